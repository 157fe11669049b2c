// Stand-in for the licence helper's type library: the native COM class AdxVCThread.VCThreadClass.
// "new VCThreadClass()" reaches CoCreateInstance in native/ole32.c, whose helper always refuses.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AdxVCThread
{
    [ComImport, Guid("5D0B7F4A-2C61-4E8B-9B0E-6A1F3C9D2E71"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVCThread
    {
        void Method1([MarshalAs(UnmanagedType.BStr)] string AApplication, [MarshalAs(UnmanagedType.BStr)] string ACode);
        void Method3();
        bool Property3 { [return: MarshalAs(UnmanagedType.VariantBool)] get; }
        bool Property4 { [return: MarshalAs(UnmanagedType.VariantBool)] get; }
        int Property7 { get; }
    }

    [ComImport, Guid("9A4C2E13-7B5D-4F60-8E21-3D7C6B0A5F94"), ClassInterface(ClassInterfaceType.None)]
    public class VCThreadClass : IVCThread
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Method1([MarshalAs(UnmanagedType.BStr)] string AApplication, [MarshalAs(UnmanagedType.BStr)] string ACode);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Method3();

        public virtual extern bool Property3
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.VariantBool)]
            get;
        }

        public virtual extern bool Property4
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.VariantBool)]
            get;
        }

        public virtual extern int Property7
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
    }
}
