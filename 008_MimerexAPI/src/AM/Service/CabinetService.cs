/*
 * Packs one stream into a cabinet and unpacks such a cabinet back into a stream, using the native
 * FCI (compression) and FDI (decompression) cabinet interfaces. The native code asks for files by
 * name. StreamFileHandling maps the fixed names "input", "output" and the temp-file name to the
 * caller's input stream, the output stream or a fresh MemoryStream. It hands each stream back as a
 * GCHandle pointer that serves as the native file handle, and the read, write, seek and close
 * callbacks turn that pointer back into the stream. GeneralCallbacks supplies HGlobal memory and
 * fixed next-cabinet and status answers. Each operation creates a native context, works inside
 * try/finally so the context is always destroyed, and keeps its delegates alive until after that.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Infrastructure.NativeInterface.Cabinet;
using Mimerex.API.AM.Infrastructure.NativeInterface.Cabinet.Fci;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using Mimerex.Context;
using System.Runtime.InteropServices;
using System.Text;
using FciDelegates = Mimerex.API.AM.Infrastructure.NativeInterface.Cabinet.Fci;
using FdiDelegates = Mimerex.API.AM.Infrastructure.NativeInterface.Cabinet.Fdi;

namespace Mimerex.API.AM.Service
{
    /// <summary>
    /// Stateless apart from what each call creates, so one instance can serve repeated calls.
    /// </summary>
    internal class CabinetService : ServiceBase, ICabinetService
    {
        /// <summary>
        /// Name given to the single entry stored in the cabinet; extraction ignores entry names and
        /// sends every entry to the output stream.
        /// </summary>
        private const string DataInCabFileName = "data";

        public CabinetService() { }

        /// <summary>
        /// Writes the whole input stream as one MSZIP-compressed entry of a cabinet written into
        /// the output stream; both streams are rewound to position 0 when the native code opens
        /// them.
        /// </summary>
        public void CompressData(Stream output, Stream input)
        {
            var handling = new StreamFileHandling(output, input);

            // Unmanaged error structure that the native calls fill on failure; it is read only to
            // build exception messages and is released when the using block ends.
            using (var erfh = new UnmanagedStructureWrapper<ErfStruct>())
            {
                // Size limits are set to int.MaxValue, the largest value the fields allow, and the
                // cabinet name is OutputFileName, so when FCI opens the cabinet file, FileOpen
                // hands it the output stream.
                var cab = new FciCCabStruct
                {
                    cb = int.MaxValue,
                    cbFolderThresh = int.MaxValue,
                    szCabPath = string.Empty,
                    szCab = StreamFileHandling.OutputFileName,
                    szDisk = string.Empty
                };

                // The delegates are kept in locals because native code keeps pointers to them for
                // the life of the context; if the GC collected one, a later callback would jump
                // into freed memory.
                FciDelegates.FciAllocDelegate memAlloc = GeneralCallbacks.MemoryAlloc.Invoke;
                FciDelegates.FciFreeDelegate memFree = GeneralCallbacks.MemoryFree.Invoke;
                FciDelegates.FciOpenDelegate fileOpen = handling.Open.Invoke;
                FciDelegates.FciReadDelegate fileRead = handling.Read.Invoke;
                FciDelegates.FciWriteDelegate fileWrite = handling.Write.Invoke;
                FciDelegates.FciCloseDelegate fileClose = handling.Close.Invoke;
                FciDelegates.FciSeekDelegate fileSeek = handling.Seek.Invoke;
                FciDelegates.FciDeleteDelegate fileDelete = handling.Delete.Invoke;
                FciDelegates.FciGetTempFileDelegate fileGetTemp = handling.TempFile.Invoke;

                // A zero handle means creation failed, and the reason is then in the error
                // structure.
                IntPtr compressHandle = NativeMethods.FciCreate(
                                            erfh.GetPointer(),
                                            handling.FilePlaced,
                                            memAlloc,
                                            memFree,
                                            fileOpen,
                                            fileRead,
                                            fileWrite,
                                            fileClose,
                                            fileSeek,
                                            fileDelete,
                                            fileGetTemp,
                                            cab,
                                            IntPtr.Zero);
                if (compressHandle == IntPtr.Zero)
                {
                    var errh = erfh.GetValueFromMemory();
                    throw new CabinetOperationFailed($"Cabinet operation failed. Failed method: {nameof(NativeMethods.FciCreate)}, erfOper = {errh?.erfOper}, erfType = {errh?.erfType}");
                }

                try
                {
                    // The source name InputFileName goes through OpenInfo and FileOpen, so the
                    // input stream is read; false means the entry is not marked to run after
                    // extraction.
                    if (!NativeMethods.FCIAddFile(
                            compressHandle,
                            StreamFileHandling.InputFileName,
                            DataInCabFileName,
                            false,
                            GeneralCallbacks.NextCabinet,
                            GeneralCallbacks.Status,
                            handling.OpenInfo,
                            CompressionType.MsZip))
                    {
                        var errh = erfh.GetValueFromMemory();
                        throw new CabinetOperationFailed($"Cabinet operation failed. Failed method: {nameof(NativeMethods.FCIAddFile)}, erfOper = {errh?.erfOper}, erfType = {errh?.erfType}");
                    }

                    // Flushing writes the finished cabinet through the write and seek callbacks
                    // into the output stream; false means no next cabinet is asked for.
                    if (!NativeMethods.FCIFlushCabinet(compressHandle, false, GeneralCallbacks.NextCabinet, GeneralCallbacks.Status))
                    {
                        var errh = erfh.GetValueFromMemory();
                        throw new CabinetOperationFailed($"Cabinet operation failed. Failed method: {nameof(NativeMethods.FCIFlushCabinet)}, erfOper = {errh?.erfOper}, erfType = {errh?.erfType}");
                    }
                }
                finally
                {
                    // In finally so the native context is freed even when adding or flushing
                    // throws.
                    NativeMethods.FCIDestroy(compressHandle);
                    compressHandle = IntPtr.Zero;
                }

                // Keeps every delegate reachable until after FCIDestroy, the last native call that
                // may use them.
                GC.KeepAlive(memAlloc);
                GC.KeepAlive(memFree);
                GC.KeepAlive(fileOpen);
                GC.KeepAlive(fileRead);
                GC.KeepAlive(fileWrite);
                GC.KeepAlive(fileClose);
                GC.KeepAlive(fileSeek);
                GC.KeepAlive(fileDelete);
                GC.KeepAlive(fileGetTemp);
            }
        }

        /// <summary>
        /// Reads a cabinet from the input stream, writes the extracted content into the output
        /// stream, and rewinds the output so the caller can read it from the start.
        /// </summary>
        public void ExtractData(Stream output, Stream input)
        {
            var handling = new StreamFileHandling(output, input);

            using (var erfh = new UnmanagedStructureWrapper<ErfStruct>())
            {
                FdiDelegates.FdiMemAllocDelegate memAlloc = GeneralCallbacks.MemoryAlloc.Invoke;
                FdiDelegates.FdiMemFreeDelegate memFree = GeneralCallbacks.MemoryFree.Invoke;
                FdiDelegates.FdiFileOpenDelegate fileOpen = handling.Open.Invoke;
                FdiDelegates.FdiFileReadDelegate fileRead = handling.Read.Invoke;
                FdiDelegates.FdiFileWriteDelegate fileWrite = handling.Write.Invoke;
                FdiDelegates.FdiFileCloseDelegate fileClose = handling.Close.Invoke;
                FdiDelegates.FdiFileSeekDelegate fileSeek = handling.Seek.Invoke;

                IntPtr decompressHandle = NativeMethods.FdiCreate(
                                            memAlloc,
                                            memFree,
                                            fileOpen,
                                            fileRead,
                                            fileWrite,
                                            fileClose,
                                            fileSeek,
                                            -1,
                                            erfh.GetPointer());
                if (decompressHandle == IntPtr.Zero)
                {
                    var errh = erfh.GetValueFromMemory();
                    throw new CabinetOperationFailed($"Cabinet operation failed. Failed method: {nameof(NativeMethods.FdiCreate)}, erfOper = {errh?.erfOper}, erfType = {errh?.erfType}");
                }

                try
                {
                    // FDI joins the empty path with InputFileName and opens it through FileOpen,
                    // which gives the input stream; ExtractNotify steers the extracted data into
                    // the output stream.
                    if (!NativeMethods.FdiCopy(
                            decompressHandle,
                            StreamFileHandling.InputFileName,
                            string.Empty,
                            0,
                            handling.FileExtractNotify,
                            IntPtr.Zero,
                            IntPtr.Zero))
                    {
                        var errh = erfh.GetValueFromMemory();
                        throw new CabinetOperationFailed($"Cabinet operation failed. Failed method: {nameof(NativeMethods.FdiCopy)}, erfOper = {errh?.erfOper}, erfType = {errh?.erfType}");
                    }
                }
                finally
                {
                    NativeMethods.FdiDestroy(decompressHandle);
                    decompressHandle = IntPtr.Zero;
                }

                // Rewinds the output, whose position sits after the last extracted byte when
                // FdiCopy returns.
                output.Seek(0, SeekOrigin.Begin);

                GC.KeepAlive(memAlloc);
                GC.KeepAlive(memFree);
                GC.KeepAlive(fileOpen);
                GC.KeepAlive(fileRead);
                GC.KeepAlive(fileWrite);
                GC.KeepAlive(fileClose);
                GC.KeepAlive(fileSeek);
            }
        }

        /// <summary>
        /// Returns true only when the first four bytes read are ASCII "MSCF", compared without
        /// regard to case; a stream shorter than four bytes gives false.
        /// </summary>
        public bool IsCabFormat(Stream stream)
        {
            byte[] cabSignature = new byte[4];

            try
            {
                // A single Read may return fewer than four bytes, and that case also gives false.
                int lenght = stream.Read(cabSignature, 0, cabSignature.Length);
                if (lenght == cabSignature.Length &&
                    string.Equals(Encoding.ASCII.GetString(cabSignature), "MSCF", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            finally
            {
                // Always rewinds to position 0, not to the stream's earlier position, so the
                // stream must be seekable.
                stream.Seek(0, SeekOrigin.Begin);
            }
            return false;
        }

        /// <summary>
        /// Callbacks that use no stream and are shared by compression and extraction.
        /// </summary>
        private class GeneralCallbacks
        {
            /// <summary>
            /// Native allocations come from the HGlobal heap and are returned to it through
            /// MemoryFree.
            /// </summary>
            public static Func<int, IntPtr> MemoryAlloc
            {
                get { return Marshal.AllocHGlobal; }
            }

            public static Action<IntPtr> MemoryFree
            {
                get { return Marshal.FreeHGlobal; }
            }

            /// <summary>
            /// Any request for a further cabinet is refused by returning false.
            /// </summary>
            public static FciGetNextCabinetDelegate NextCabinet
            {
                get
                {
                    return (_, _, _) =>
                    {
                        return false;
                    };
                }
            }

            /// <summary>
            /// Answers Ok to every progress notification, so none of them stops compression.
            /// </summary>
            public static FciStatusDelegate Status
            {
                get
                {
                    return (_, _, _, _) =>
                    {
                        return ReturnValue.Ok;
                    };
                }
            }
        }

        /// <summary>
        /// Makes the native code's file calls work on streams; the file handles it issues are
        /// GCHandle pointers, valid until FileClose frees them.
        /// </summary>
        private class StreamFileHandling
        {
            public const string InputFileName = "input";
            public const string OutputFileName = "output";
            /// <summary>
            /// Each request for a temp file gets this same name, and each open of it creates a new
            /// empty MemoryStream.
            /// </summary>
            private const string TempFileName = "CabTempFile";

            private readonly Stream input;
            private readonly Stream output;

            public StreamFileHandling(Stream output, Stream input)
            {
                this.output = output;
                this.input = input;
            }

            public Func<string, int, int, IntPtr> Open
            {
                get { return FileOpen; }
            }

            public Func<IntPtr, byte[], int, int> Read
            {
                get { return FileRead; }
            }

            public Func<IntPtr, byte[], int, int> Write
            {
                get { return FileWrite; }
            }

            public Func<IntPtr, int> Close
            {
                get { return FileClose; }
            }

            public Func<IntPtr, int, int, int> Seek
            {
                get { return FileSeek; }
            }

            /// <summary>
            /// Reports success without doing anything; the temp MemoryStreams are not kept once
            /// their handles are freed.
            /// </summary>
            public Func<string, int> Delete
            {
                get
                {
                    return _ => 0;
                }
            }

            public Func<StringBuilder, int, bool> TempFile
            {
                get { return GetTempFile; }
            }

            public FciGetOpenInfoDelegate OpenInfo
            {
                get { return FileOpenInfo; }
            }

            /// <summary>
            /// Answers 0 to every placed-file notification.
            /// </summary>
            public FciFilePlacedDelegate FilePlaced
            {
                get
                {
                    return (_, _, _, _, _) =>
                    {
                        return 0;
                    };
                }
            }

            public FdiDelegates.FdiNotifyDelegate FileExtractNotify
            {
                get { return ExtractNotify; }
            }

            /// <summary>
            /// Zeroes the date, time and attributes, so entries are stored without a timestamp or
            /// attributes, then opens the named file.
            /// </summary>
            private IntPtr FileOpenInfo(string name, ref ushort date, ref ushort time, ref ushort attribs)
            {
                date = 0;
                time = 0;
                attribs = 0;
                return FileOpen(name, 0, 0);
            }

            /// <summary>
            /// The open flags and mode are ignored, and any name other than the three known ones
            /// throws.
            /// </summary>
            private IntPtr FileOpen(string fileName, int oflag, int pmode)
            {
                Stream stream;
                switch (fileName)
                {
                    case TempFileName:
                        stream = new MemoryStream();
                        break;

                    case InputFileName:
                        stream = input;
                        break;

                    case OutputFileName:
                        stream = output;
                        break;

                    default:
                        throw new CabinetOperationFailed($"Unknown file \"{fileName}\" was opened.");
                }

                // Every open starts at the beginning, so the cabinet is written to the output
                // stream from position 0 and the input is read from position 0.
                stream.Position = 0;

                //this handle will be freeted in function FileClose
                return (IntPtr)GCHandle.Alloc(stream);
            }

            // The j is the number of read bytes.
            private int FileRead(IntPtr hf, byte[] buffer, int cb)
            {
                // Loops because a stream may return fewer bytes than asked. For example, with cb =
                // 100 and reads of 60 and then 40, it returns 100; at the end of the stream it
                // returns fewer, or 0.
                Stream stream = StreamFromHandle(hf);

                int j = 0;
                while (j < cb)
                {
                    int readBytes = stream.Read(buffer, j, cb - j);
                    if (readBytes == 0)
                        break;
                    j += readBytes;
                }
                return j;
            }

            /// <summary>
            /// Writes all cb bytes and reports cb as written; a failing write throws rather than
            /// returning a short count.
            /// </summary>
            private int FileWrite(IntPtr hf, byte[] buffer, int cb)
            {
                Stream stream = StreamFromHandle(hf);

                stream.Write(buffer, 0, cb);

                return cb;
            }

            /// <summary>
            /// Frees only the GCHandle; the caller's streams are not disposed, and the handle is
            /// invalid after this.
            /// </summary>
            private int FileClose(IntPtr hf)
            {
                var gcHndl = (GCHandle)hf;
                gcHndl.Free();
                return 0;
            }

            /// <summary>
            /// The native origin codes 0, 1 and 2 (set, current, end) match SeekOrigin Begin,
            /// Current and End, so they are cast directly; the long position is cut to int.
            /// </summary>
            private int FileSeek(IntPtr hf, int dist, int seektype)
            {
                return (int)StreamFromHandle(hf).Seek(dist, (SeekOrigin)seektype);
            }

            /// <summary>
            /// Ignores the length limit and always gives the same temp name.
            /// </summary>
            private bool GetTempFile(StringBuilder fileName, int maxLenght)
            {
                fileName.Clear();
                fileName.Append(TempFileName);
                return true;
            }

            /// <summary>
            /// Turns a handle from FileOpen back into its stream, throwing if the handle is zero or
            /// no longer points to a stream.
            /// </summary>
            private static Stream StreamFromHandle(IntPtr hf)
            {
                if (hf == IntPtr.Zero)
                {
                    throw new NullReferenceException("Handle is NULL.");
                }

                var gcHndl = (GCHandle)hf;
                if (gcHndl.Target == null)
                {
                    throw new NullReferenceException("Handle to stream is NULL.");
                }

                return (Stream)gcHndl.Target;
            }

            /// <summary>
            /// CopyFile returns a handle to the output stream, which makes FDI extract the entry
            /// into it. CloseFileInfo closes that handle and returns 1 for success. Every other
            /// notification returns zero.
            /// </summary>
            private IntPtr ExtractNotify(FdiDelegates.FdiNotificationType fdint, FdiDelegates.FdiNotificationStruct fdin)
            {
                switch (fdint)
                {
                    case FdiDelegates.FdiNotificationType.CopyFile:
                        //Open the output stream the extracted data are copied into
                        return FileOpen(OutputFileName, 0, 0);

                    case FdiDelegates.FdiNotificationType.CloseFileInfo:
                        FileClose(fdin.hf);
                        return (IntPtr)1;

                    default:
                        return IntPtr.Zero;
                }
            }
        }
    }
}
