/*
 * Binds the Windows cabinet library functions for building cabinets (FCI) and extracting them
 * (FDI). A cabinet is built with FciCreate, then FCIAddFile per file, then FCIFlushCabinet to
 * write it, then FCIDestroy to free the context. Extraction runs FdiCreate, FdiCopy and then
 * FdiDestroy. Each create returns a context handle, zero on failure, that the later calls take and
 * only the matching destroy frees.
 */
using Mimerex.API.AM.Infrastructure.NativeInterface.Cabinet.Fci;
using Mimerex.API.AM.Infrastructure.NativeInterface.Cabinet.Fdi;
using System.Runtime.InteropServices;

namespace Mimerex.API.AM.Infrastructure.NativeInterface.Cabinet;

/// <summary>
/// The Windows cabinet library (cabinet.dll: FCI compresses, FDI extracts). Windows only: on
/// other systems every call throws DllNotFoundException.
/// </summary>
internal static class NativeMethods
{
    private const string CabinetDll = "cabinet.dll";

    /// <summary>
    /// perf is a raw pointer to an ERF block, which must live in unmanaged memory until FCIDestroy.
    /// Because pccab is [In, Out], FCI's changes to the CCAB come back to the managed object. pv is
    /// handed back to the callbacks.
    /// </summary>
    [DllImport(CabinetDll, EntryPoint = "FCICreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern IntPtr FciCreate(
        IntPtr perf,
        FciFilePlacedDelegate pfnfcifp,
        FciAllocDelegate pfna,
        FciFreeDelegate pfnf,
        FciOpenDelegate pfnopen,
        FciReadDelegate pfnread,
        FciWriteDelegate pfnwrite,
        FciCloseDelegate pfnclose,
        FciSeekDelegate pfnseek,
        FciDeleteDelegate pfndelete,
        FciGetTempFileDelegate pfnfcigtf,
        [In, Out] FciCCabStruct pccab,
        IntPtr pv);

    /// <summary>
    /// pszSourceFile is the file on disk, and pszFileName the name stored in the cabinet. fExecute
    /// marks the file to be run after extraction.
    /// </summary>
    [DllImport(CabinetDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool FCIAddFile(
        IntPtr hfci,
        string pszSourceFile,
        string pszFileName,
        [MarshalAs(UnmanagedType.Bool)] bool fExecute,
        FciGetNextCabinetDelegate pfnfcignc,
        FciStatusDelegate pfnfcis,
        FciGetOpenInfoDelegate pfnfcigoi,
        CompressionType typeCompress);

    /// <summary>
    /// With fGetNextCab false, the cabinet written here ends the set.
    /// </summary>
    [DllImport(CabinetDll, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool FCIFlushCabinet(
        IntPtr hfci,
        [MarshalAs(UnmanagedType.Bool)] bool fGetNextCab,
        FciGetNextCabinetDelegate pfnfcignc,
        FciStatusDelegate pfnfcis);

    [DllImport(CabinetDll, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool FCIDestroy(IntPtr hfci);

    /// <summary>
    /// cpuType selects the CPU variant of the decompressor; -1 lets FDI detect it.
    /// </summary>
    [DllImport(CabinetDll, EntryPoint = "FDICreate", CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr FdiCreate(
        FdiMemAllocDelegate pfnalloc,
        FdiMemFreeDelegate pfnfree,
        FdiFileOpenDelegate pfnopen,
        FdiFileReadDelegate pfnread,
        FdiFileWriteDelegate pfnwrite,
        FdiFileCloseDelegate pfnclose,
        FdiFileSeekDelegate pfnseek,
        int cpuType,
        IntPtr perf);

    /// <summary>
    /// FDI joins pszCabPath and pszCabinet into the cabinet's path. pfnfdid is the decryption
    /// callback, zero for none, and pvUser comes back in each notification's pv.
    /// </summary>
    [DllImport(CabinetDll, EntryPoint = "FDICopy", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool FdiCopy(
        IntPtr hfdi,
        string pszCabinet,
        string pszCabPath,
        int flags,
        FdiNotifyDelegate pfnfdin,
        IntPtr pfnfdid,
        IntPtr pvUser);

    [DllImport(CabinetDll, EntryPoint = "FDIDestroy", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool FdiDestroy(IntPtr hfdi);
}

/// <summary>The error block (ERF) FCI and FDI fill when a call fails.</summary>
[StructLayout(LayoutKind.Sequential)]
internal class ErfStruct
{
    /// <summary>
    /// erfOper is the FCI or FDI error code, erfType the C runtime errno where one applies, and
    /// fError is set when a call failed.
    /// </summary>
    public int erfOper;
    public int erfType;
    [MarshalAs(UnmanagedType.Bool)]
    public bool fError;
}

/// <summary>FCI's compression types (TCOMP).</summary>
internal enum CompressionType : ushort
{
    None = 0x0000,
    /// <summary>
    /// MsZip is deflate compression in the MSZIP cabinet format, and None stores files
    /// uncompressed.
    /// </summary>
    MsZip = 0x0001
}
