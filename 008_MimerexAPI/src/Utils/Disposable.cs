using System;

namespace Mimerex.API.Utils
{
    /// <summary>
    /// Abstraktní třída implementující standardní Dispose pattern.
    /// Dědící třídy pak implementují metodu DisposeCore, kde se provádí uvolnění neřízených zdrojů.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        ~Disposable()
        {
            Dispose(false);
        }

        protected abstract void DisposeCore();

        protected bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// DisposeCore runs only on an explicit Dispose; the finalizer path just marks the object
        /// disposed, and a second Dispose call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!IsDisposed && disposing)
                DisposeCore();

            IsDisposed = true;
        }
    }
}
