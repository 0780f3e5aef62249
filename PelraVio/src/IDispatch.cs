using System;
using System.Runtime.InteropServices;
using DISPPARAMS = System.Runtime.InteropServices.ComTypes.DISPPARAMS;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;

namespace PelraVio
{
    /// <summary>
    /// The COM automation interface, for calls by DISPID on Office objects whose typed wrapper
    /// fails (ComUtil). All four methods are declared so that Invoke sits in its slot.
    /// </summary>
    [ComImport]
    [Guid("00020400-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IDispatch
    {
        int GetTypeInfoCount();

        [return: MarshalAs(UnmanagedType.Interface)]
        object GetTypeInfo(int iTInfo, int lcid);

        void GetIDsOfNames(ref Guid riid, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] rgszNames,
            int cNames, int lcid, [MarshalAs(UnmanagedType.LPArray)] int[] rgDispId);

        void Invoke(int dispIdMember, ref Guid riid, int lcid, ushort wFlags, ref DISPPARAMS pDispParams,
            out object pVarResult, ref EXCEPINFO pExcepInfo, IntPtr[] puArgErr);
    }
}
