/*
 * Declares the callbacks the Windows cabinet compressor (FCI) calls, and the CCAB block it reads,
 * so managed code can supply memory, file, temp-file and progress handling. The memory, file and
 * temp-file delegates go to FciCreate. The next-cabinet, status and open-info delegates go to each
 * FCIAddFile or FCIFlushCabinet call. Any delegate handed to native code must stay referenced on
 * the managed side until FCI stops calling it, or the garbage collector can free it while FCI
 * still holds its pointer.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Mimerex.API.AM.Infrastructure.NativeInterface.Cabinet.Fci;

// Callbacks FCI calls (cdecl). The trailing error and context pointers FCI passes to the file
// callbacks are not declared; under cdecl the caller removes them.

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate IntPtr FciAllocDelegate(int cb);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void FciFreeDelegate(IntPtr memory);

[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
internal delegate IntPtr FciOpenDelegate(string pszFile, int oflag, int pmode);

/// <summary>
/// SizeParamIndex = 2 sizes the array from cb, so the callback sees exactly cb bytes, and [In, Out]
/// copies what it fills back into FCI's buffer.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int FciReadDelegate(IntPtr hf, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] memory, int cb);

/// <summary>
/// Only [In]: the bytes travel from FCI to the callback and are not copied back.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int FciWriteDelegate(IntPtr hf, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] memory, int cb);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int FciCloseDelegate(IntPtr hf);

/// <summary>
/// seektype is the C lseek origin (0 from start, 1 from current, 2 from end), and the callback
/// returns the new position.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int FciSeekDelegate(IntPtr hf, int dist, int seektype);

[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
internal delegate int FciDeleteDelegate(string pszFile);

/// <summary>
/// The callback writes a temp file name into pszTempName, which holds at most cbTempName
/// characters, and returns true when it produced one.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
[return: MarshalAs(UnmanagedType.Bool)]
internal delegate bool FciGetTempFileDelegate(StringBuilder pszTempName, int cbTempName);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
[return: MarshalAs(UnmanagedType.Bool)]
internal delegate bool FciGetNextCabinetDelegate(IntPtr pccab, uint cbPrevCab, IntPtr pv);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate ReturnValue FciStatusDelegate(uint typeStatus, uint cb1, uint cb2, IntPtr pv);

/// <summary>
/// Fills the file's DOS date, time and attributes through the ref parameters and returns an open
/// handle, as the open callback does.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
internal delegate IntPtr FciGetOpenInfoDelegate(string pszName, ref ushort pdate, ref ushort ptime, ref ushort pattribs);

/// <summary>
/// fContinuation is true when this part of the file continues one placed in an earlier cabinet.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
internal delegate int FciFilePlacedDelegate(IntPtr pccab, string pszFile, int cbFile, [MarshalAs(UnmanagedType.Bool)] bool fContinuation, IntPtr pv);

/// <summary>What an FCI status callback returns: 0 goes on, -1 aborts.</summary>
internal enum ReturnValue : int
{
    Ok = 0,
    Abort = -1
}

/// <summary>The cabinet parameters (CCAB) FCI creates the cabinet with.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
internal class FciCCabStruct
{
    /// <summary>
    /// Sequential layout means the field order and types must match the native CCAB exactly; cb is
    /// the largest cabinet size in bytes.
    /// </summary>
    public int cb;
    public int cbFolderThresh;
    public uint cbReserveCFHeader;
    public uint cbReserveCFFolder;
    public uint cbReserveCFData;
    public int iCab;
    public int iDisk;
    public int fFailOnIncompressible;
    public ushort setID;
    /// <summary>
    /// ByValTStr with SizeConst 256 inlines a fixed ANSI buffer, so each string holds at most 255
    /// characters plus its terminator.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string szDisk;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string szCab;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string szCabPath;
}
