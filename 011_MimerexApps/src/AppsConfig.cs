using Mimerex.API.ExternService.WebService;
using Mimerex.Apps.Utils;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Mimerex.Apps
{
    /// <summary>
    /// Static settings of the custom-apps library, set by the host at startup: where connections
    /// come from, where errors are logged, the help desk web service the apps call, and the extra
    /// libraries scripts are compiled against.
    /// </summary>
    public static class AppsConfig
    {
        private static readonly object LibrariesLock = new object();
        private static IReadOnlyList<MetadataReference> libraries = Array.Empty<MetadataReference>();

        public static IConnectionProvider ConnectionProvider { get; set; }

        public static ILogger Logger { get; set; }

        public static ISDWebService WebService { get; set; }

        /// <summary>
        /// References to the libraries named by InitLibs.
        /// </summary>
        internal static IReadOnlyList<MetadataReference> Libraries
        {
            get { lock (LibrariesLock) return libraries; }
        }

        /// <summary>
        /// Loads the libraries that scripts may use and keeps references to them for compilation.
        /// The list is separated by ';' or ','; each item is an assembly file, relative to the
        /// application's folder unless rooted. A null or empty list means no extra library; a
        /// library that can't be loaded is logged and skipped.
        /// </summary>
        public static void InitLibs(string compilationLibraries)
        {
            var references = new List<MetadataReference>();
            var items = (compilationLibraries ?? string.Empty)
                .Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            foreach (var item in items)
            {
                try
                {
                    var path = Path.IsPathRooted(item) ? item : Path.Combine(AppContext.BaseDirectory, item);
                    var assembly = Assembly.LoadFrom(path);
                    references.Add(MetadataReference.CreateFromFile(assembly.Location));
                }
                catch (Exception ex)
                {
                    Logger?.LogErrorMessage(ex);
                }
            }

            lock (LibrariesLock)
                libraries = references;
        }
    }
}
