/* Stand-in for Windows' ole32.dll: only CoCreateInstance, which Mono calls for "new" on a
   [ComImport] class. It hands back the licence helper (AdxVCThread.VCThreadClass), which always
   refuses: not registered, not activated, no trial days left. Nothing changes that. */

typedef int HRESULT;
typedef struct VCThread { const void **vtable; } VCThread;

static HRESULT QueryInterface(VCThread *self, const void *iid, void **result)
{
    *result = self;
    return 0;
}

static unsigned int AddRef(VCThread *self) { return 1; }
static unsigned int Release(VCThread *self) { return 1; }

/* Method1(application, code) and Method3() are accepted and change nothing. */
static HRESULT Method1(VCThread *self, void *application, void *code) { return 0; }
static HRESULT Method3(VCThread *self) { return 0; }

/* Property3 (registered) and Property4 (activated) are VARIANT_BOOL: always false. */
static HRESULT GetProperty3(VCThread *self, short *result) { *result = 0; return 0; }
static HRESULT GetProperty4(VCThread *self, short *result) { *result = 0; return 0; }

/* Property7: the trial days left, always none. */
static HRESULT GetProperty7(VCThread *self, int *result) { *result = 0; return 0; }

static const void *vtable[] = { (void *)QueryInterface, (void *)AddRef, (void *)Release,
    (void *)Method1, (void *)Method3, (void *)GetProperty3, (void *)GetProperty4, (void *)GetProperty7 };
static VCThread helper = { vtable };

HRESULT CoCreateInstance(const void *clsid, void *outer, unsigned int context, const void *iid, void **result)
{
    *result = &helper;
    return 0;
}
