// A stand-in for WixToolset.Dtf.WindowsInstaller, written for this project. Windows Installer
// (msi.dll) is not on this system, so a database opens (the file must exist) but a query finds
// nothing: ExecuteScalar returns null, and the caller reports no version from the MSI.
using System;
using System.IO;

namespace WixToolset.Dtf.WindowsInstaller
{
    public enum DatabaseOpenMode
    {
        ReadOnly = 0,
        Transact = 1,
        Direct = 2,
        Create = 3,
        CreateDirect = 4,
    }

    /// <summary>An installer database (.msi) opened for queries.</summary>
    public class Database : IDisposable
    {
        public Database(string filePath)
            : this(filePath, DatabaseOpenMode.ReadOnly)
        {
        }

        public Database(string filePath, DatabaseOpenMode openMode)
        {
            if (openMode == DatabaseOpenMode.ReadOnly && !File.Exists(filePath))
                throw new FileNotFoundException("Installer database not found.", filePath);
            FilePath = filePath;
            OpenMode = openMode;
        }

        public string FilePath { get; }
        public DatabaseOpenMode OpenMode { get; }

        /// <summary>The first value a query selects; null, as no installer engine is here to run it.</summary>
        public object ExecuteScalar(string sql, params object[] parameters) => null;

        public void Dispose()
        {
        }
    }
}
