/* Stand-in for the two Windows user32.dll calls that ProgressForm.CreateParams makes: there is no
   foreground window here, so the progress dialog keeps its own position. */
typedef struct RECT { int Left, Top, Right, Bottom; } RECT;

void *GetForegroundWindow(void)
{
    return 0;
}

int GetWindowRect(void *window, RECT *rect)
{
    return 0;
}
