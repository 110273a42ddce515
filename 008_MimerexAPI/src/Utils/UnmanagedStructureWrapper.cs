using System.Runtime.InteropServices;


namespace Mimerex.API.Utils;

/// <summary>
/// This class is used to wrap all structures that will be passed to a C++ functions. 
/// Once the data is returned, struct value can be retrieved and Dispose method can be called.
/// </summary>
class UnmanagedStructureWrapper<T> : IDisposable
{
    private readonly IntPtr Pointer;
    protected bool isDisposed = false;

    public UnmanagedStructureWrapper()
    {
        // Allocates exactly Marshal.SizeOf<T>() bytes. The memory is not initialised, so reading
        // it before native code writes it returns arbitrary contents.
        Pointer = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
    }

    /// <summary>
    /// Retrieves a value from the memory.
    /// Convenience method that hides all necessary calls.
    /// Related mostly to structures.
    /// </summary>
    /// <returns></returns>
    public T GetValueFromMemory()
    {
        CheckDisposed();
        return Marshal.PtrToStructure<T>(Pointer);
    }

    /// <summary>
    /// Returns pointer.
    /// </summary>
    /// <returns></returns>
    public IntPtr GetPointer()
    {
        CheckDisposed();
        return Pointer;
    }

    protected void CheckDisposed()
    {
        if (isDisposed)
        {
            throw new ObjectDisposedException("UnmanagedStructureWrapper");
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes the memory free only once, whether through Dispose or the finalizer. The
        // finalizer frees it only when Dispose was never called.
        if (!isDisposed)
        {
            Marshal.FreeHGlobal(Pointer);
            isDisposed = true;

        }
    }

    ~UnmanagedStructureWrapper()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
