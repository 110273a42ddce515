/*
 * Turns app scripts into in-memory assemblies with Roslyn and records on each stored script
 * whether it compiled and whether it had warnings. Compile handles one script and CompileApp a
 * whole app. Both compile the library scripts on their own, then compile every other script
 * against the libraries' image references, so a script can use library types with no file on disk.
 * Every compilation also references the runtime's framework assemblies, the apps API assembly and
 * the libraries AppsConfig.InitLibs holds at that moment. Only SaveOutcome writes results back to
 * the repository.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Apps.API;
using Mimerex.Apps.Model;
using Mimerex.Apps.Repository;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mimerex.Apps
{
    /// <summary>
    /// Compiles custom app scripts with Roslyn into in-memory assemblies. A script is compiled
    /// together with the library scripts of its app, which become its dependencies. After each
    /// compilation of a stored script its IsCompilable and Warning flags are saved.
    /// </summary>
    public class Compiler : ICompiler
    {
        private static readonly CSharpParseOptions ParseOptions = new CSharpParseOptions(LanguageVersion.Latest);

        /// <summary>
        /// Nullable annotations are allowed without nullable warnings, and the output is a
        /// Release-optimised library.
        /// </summary>
        private static readonly CSharpCompilationOptions CompilationOptions =
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release, nullableContextOptions: NullableContextOptions.Annotations);

        /// <summary>
        /// Built once, on the first compilation or GetBaseReferences call, and shared by every
        /// Compiler.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<MetadataReference>> PlatformReferences = new Lazy<IReadOnlyList<MetadataReference>>(LoadPlatformReferences);

        internal Repository.IScriptRepository scriptRepository = new ScriptRepository();

        public CompilationResult Compile(Script script)
        {
            if (script.IsLibCode)
                return SaveOutcome(script, CompileLibrary(script));

            // The libraries are compiled again on every call and their outcomes are not saved;
            // only the script's own outcome is stored. The Where keeps a script from referencing
            // itself.
            var libraries = scriptRepository.GetClassLibraries(script.id)
                .Where(l => l.id != script.id)
                .Select(CompileLibrary)
                .ToList();

            return SaveOutcome(script, CompileWithLibraries(script, libraries));
        }

        public IDictionary<int, CompilationResult> CompileApp(int appId)
        {
            // Libraries are compiled first, so each other script gets all of them whatever order
            // the repository returns.
            var scripts = scriptRepository.GetByAppId(appId).ToList();
            var results = new Dictionary<int, CompilationResult>();

            var libraries = new List<CompilationResult>();
            foreach (var library in scripts.Where(s => s.IsLibCode))
            {
                var result = SaveOutcome(library, CompileLibrary(library));
                results[library.id] = result;
                libraries.Add(result);
            }

            foreach (var script in scripts.Where(s => !s.IsLibCode))
                results[script.id] = SaveOutcome(script, CompileWithLibraries(script, libraries));

            return results;
        }

        public CompilationResult CompileLibrary(Script library)
        {
            return Emit(library, Enumerable.Empty<MetadataReference>());
        }

        private CompilationResult CompileWithLibraries(Script script, IList<CompilationResult> libraries)
        {
            // Example: with library A compiled and library B failed, the script is built against A
            // only and Dependencies holds A. The result reports failure even if the script itself
            // emitted, and its Result and Reference then stay set.
            var result = Emit(script, libraries.Where(l => l.CompilationSucceeded && l.Reference != null).Select(l => l.Reference!));
            result.Dependencies = libraries.Where(l => l.CompilationSucceeded).ToList();
            // A script that uses a broken library fails with it.
            if (libraries.Any(l => !l.CompilationSucceeded))
                result.CompilationSucceeded = false;
            return result;
        }

        private static CompilationResult Emit(Script script, IEnumerable<MetadataReference> extraReferences)
        {
            var tree = CSharpSyntaxTree.ParseText(script.Code ?? string.Empty, ParseOptions, path: script.Name ?? string.Empty);
            // The Guid gives every compilation its own assembly name, even for the same script.
            var assemblyName = $"MimerexApp{script.AppId}_Script{script.id}_{Guid.NewGuid():N}";
            var compilation = CSharpCompilation.Create(assemblyName, new[] { tree },
                PlatformReferences.Value.Concat(AppsConfig.Libraries).Concat(extraReferences), CompilationOptions);

            using var stream = new MemoryStream();
            var emit = compilation.Emit(stream);

            var result = new CompilationResult
            {
                CompilationSucceeded = emit.Success,
                CompilationErrors = emit.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.ToCompilation()).ToList(),
                CompilationWarnings = emit.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Warning).Select(d => d.ToCompilation()).ToList(),
                Dependencies = new List<CompilationResult>(),
            };

            if (emit.Success)
            {
                result.Result = stream.ToArray();
                // The reference is built from the in-memory image, and this is how libraries reach
                // CompileWithLibraries.
                result.Reference = MetadataReference.CreateFromImage(result.Result);
            }

            return result;
        }

        /// <summary>
        /// Stores whether a saved script compiles and whether it has warnings, when that changed.
        /// </summary>
        private CompilationResult SaveOutcome(Script script, CompilationResult result)
        {
            var warning = result.CompilationWarnings?.Any() ?? false;
            // Scripts with an id of 0 or below are never written, and a stored script is updated
            // only when one of its two flags differs.
            if (script.id > 0 && (script.IsCompilable != result.CompilationSucceeded || script.Warning != warning))
            {
                script.IsCompilable = result.CompilationSucceeded;
                script.Warning = warning;
                scriptRepository.Update(script);
            }
            return result;
        }

        /// <summary>
        /// The references every script is compiled against: the platform's and the apps'
        /// libraries (the script editor's completion workspace starts from them).
        /// </summary>
        public static IEnumerable<MetadataReference> GetBaseReferences()
        {
            return PlatformReferences.Value.Concat(AppsConfig.Libraries);
        }

        /// <summary>
        /// The framework's assemblies plus the one holding the apps API (and the help desk API
        /// it is compiled with).
        /// </summary>
        private static IReadOnlyList<MetadataReference> LoadPlatformReferences()
        {
            // The runtime lists its framework assemblies here, separated by the platform's path
            // separator. The case-insensitive set drops duplicates, including the two assemblies
            // added next if they are already listed.
            var paths = ((AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string) ?? string.Empty)
                .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            paths.Add(typeof(ICustomWS).Assembly.Location);
            paths.Add(typeof(Microsoft.Data.SqlClient.SqlConnection).Assembly.Location);

            // Paths that are empty, as an in-memory assembly's Location is, or that don't exist
            // are skipped.
            return paths.Where(p => !string.IsNullOrEmpty(p) && File.Exists(p))
                .Select(p => (MetadataReference)MetadataReference.CreateFromFile(p))
                .ToList();
        }
    }
}
