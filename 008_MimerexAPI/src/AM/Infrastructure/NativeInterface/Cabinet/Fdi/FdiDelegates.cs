/*
 * Declares the callbacks the cabinet extractor (FDI) calls for memory, file I/O and notifications,
 * with the notification codes and data FDICopy passes. The memory and file delegates go to
 * FdiCreate, and the notify delegate goes to each FdiCopy call, whose return value steers
 * extraction.
 */
using System.Runtime.InteropServices;

namespace Mimerex.API.AM.Infrastructure.NativeInterface.Cabinet.Fdi;

// Callbacks FDI calls (cdecl).

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate IntPtr FdiMemAllocDelegate(int cb);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void FdiMemFreeDelegate(IntPtr memory);

[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
internal delegate IntPtr FdiFileOpenDelegate(string pszFile, int oflag, int pmode);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int FdiFileReadDelegate(IntPtr hf, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pv, int cb);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int FdiFileWriteDelegate(IntPtr hf, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pv, int cb);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int FdiFileCloseDelegate(IntPtr hf);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int FdiFileSeekDelegate(IntPtr hf, int dist, int seektype);

/// <summary>
/// For CopyFile, returning a file handle makes FDI write the file there, zero skips it and -1
/// aborts; the other notifications return zero to go on.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate IntPtr FdiNotifyDelegate(FdiNotificationType fdint, [In] FdiNotificationStruct fdin);

/// <summary>The notifications FDICopy sends (FDINOTIFICATIONTYPE).</summary>
internal enum FdiNotificationType
{
    CabinetInfo = 0,
    PartialFile = 1,
    /// <summary>
    /// psz1 carries the file's name in the cabinet and cb its uncompressed size.
    /// </summary>
    CopyFile = 2,
    /// <summary>
    /// hf is the handle to close, and date, time and attribs are the values to set on the file.
    /// </summary>
    CloseFileInfo = 3,
    NextCabinet = 4,
    Enumerate = 5
}

/// <summary>The data of an FDI notification (FDINOTIFICATION).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
internal class FdiNotificationStruct
{
    public int cb;
    /// <summary>
    /// The name fields stay raw pointers, so the callback reads them with Marshal.PtrToStringAnsi.
    /// </summary>
    public IntPtr psz1;
    public IntPtr psz2;
    public IntPtr psz3;
    public IntPtr pv;
    public IntPtr hf;
    public ushort date;
    public ushort time;
    public ushort attribs;
    public ushort setID;
    public ushort iCabinet;
    public ushort iFolder;
    public int fdie;
}
