/*
 * Compiles, validates, stores and deletes an application's scripts, and serves its cached library
 * code. Compile handles a normal script on its own. For a library script it first recompiles the
 * whole app and reports, as one extra message, every compilable script that now fails.
 * UpdateOrCreate validates the name and saves the script; for a library script it then evicts the
 * cache entry, so the next GetLibCode reads the repository again.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Internal;
using Mimerex.API.Utils;
using Mimerex.Apps;
using Mimerex.Apps.Model;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Resources;
using Microsoft.CodeAnalysis.CSharp;

namespace Mimerex.WebApp.Service.Common.Implementation
{
    public class ScriptService : IScriptService
    {
        public IScriptRepository scriptRepository = new ScriptRepository();
        public ICompilerProvider compilerProvider = new CompilerProvider();
        /// <summary>
        /// Asks the provider on every access, so library compilation obtains a compiler twice.
        /// </summary>
        private ICompiler Compiler => compilerProvider.GetCompiler();

        public IEnumerable<CompilationModel> Compile(Script model)
        {
            if (!model.IsLibCode)
            {
                var compilationResult = Compiler.Compile(model);

                // Errors come first, then warnings, merged with Union, which also drops items the
                // element type considers equal. A null result, or one without an error list,
                // returns only the warnings or an empty sequence.
                return compilationResult?.CompilationErrors != null
                    ? compilationResult?.CompilationErrors?.Union(compilationResult?.CompilationWarnings ?? Enumerable.Empty<CompilationModel>())
                    : compilationResult?.CompilationWarnings ?? Enumerable.Empty<CompilationModel>();
            }

            var scripts = scriptRepository.GetByAppId(model.AppId);
            var errorResult = Compiler.CompileApp(model.AppId);
            var brokenScripts = new List<string>();
            foreach (var result in errorResult)
            {
                // Results are keyed by script id; First throws InvalidOperationException when a
                // result id has no script in the app. Failing scripts that are not compilable are
                // not reported.
                var script = scripts.Where(s => s.id == result.Key).First();
                if (!result.Value.CompilationSucceeded && script.IsCompilable)
                {
                    brokenScripts.Add(script.Name);
                }
            }

            // The library script itself is compiled after the app-wide pass, and its own errors
            // come before the summary entry.
            var result1 = Compiler.Compile(model);
            var compilationResults = result1?.CompilationErrors;
            if (brokenScripts.Any())
            {
                var completeCaption = Localization.CouldntCompileFollowingScripts + string.Join(", ", brokenScripts);
                // If the model itself produced no error list, this appended summary starts
                // a new list.
                compilationResults = (compilationResults ?? Enumerable.Empty<CompilationModel>()).Append(
                    new CompilationModel()
                    {
                        Column = 0,
                        Row = 0,
                        FullText = completeCaption,
                        Text = completeCaption
                    });
            }

            // Example: own errors [E1], warnings [W1] and broken scripts A and B give E1, then the
            // summary naming 'A, B', then W1.
            return compilationResults != null
                ? compilationResults?.Union(result1?.CompilationWarnings ?? Enumerable.Empty<CompilationModel>())
                : result1?.CompilationWarnings ?? Enumerable.Empty<CompilationModel>();
        }

        public void Delete(int scriptId)
        {
            Script script = scriptRepository.GetById(scriptId);
            if (script == null)
            {
                throw new InvalidOperationException($"Script with {nameof(scriptId)}: {scriptId} was not found.");
            }

            scriptRepository.Delete(script);
        }

        public Script GetById(int scriptId)
        {
            // Ids must be positive; zero or less throws before the repository is asked.
            if (scriptId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(scriptId));
            }

            return scriptRepository.GetById(scriptId);
        }

        public bool IsNameAlreadyUsed(int appId, int? scriptId, string name)
        {
            // The application must exist; otherwise ArgumentOutOfRangeException is thrown before
            // the name lookup.
            App app = Application.GetById(appId);
            if (app == null)
            {
                throw new ArgumentOutOfRangeException($"Application with {nameof(appId)}: {appId} was not found.");
            }

            return scriptRepository.IsNameAlreadyUsed(appId, scriptId, name);
        }

        public bool IsNameValid(string name)
        {
            // Applies C# identifier rules: 'MyScript1' passes, while '1Script' and 'my-script'
            // fail.
            return SyntaxFacts.IsValidIdentifier(name);
        }

        public Script UpdateOrCreate(Script scriptModel)
        {
            if (scriptModel == null)
            {
                throw new ArgumentNullException(nameof(scriptModel));
            }
            // Uniqueness is checked before identifier validity, so a name that is both taken and
            // invalid reports the duplicate.
            if (scriptRepository.IsNameAlreadyUsed(scriptModel.AppId, scriptModel.id, scriptModel.Name))
            {
                throw new ArgumentException("Script with name " + scriptModel.Name + " already exists within this application");
            }

            if (!IsNameValid(scriptModel.Name))
            {
                throw new ArgumentException("Script name " + scriptModel.Name + " is invalid name for class");
            }

            scriptModel.LastChanged = DateTime.UtcNow;
            if (scriptModel.id == 0)
            {
                scriptRepository.Create(scriptModel);
            }
            else
            {
                scriptRepository.Update(scriptModel);
            }

            if (scriptModel.IsLibCode)
            {
                // Only library scripts feed the cached library code, so only they evict it.
                CacheUtil.RemoveItem(GetCacheKeyForLibCode(scriptModel.AppId));
            }

            return scriptModel;
        }

        public string GetLibCode(int appId)
        {
            // Cached for ten minutes under a per-app key; app 7, for example, uses 'LibCode_App7'.
            return CacheUtil.GetOrCreateCachedItem(GetCacheKeyForLibCode(appId), () => GetLibCodeInternal(appId),
                TimeSpan.FromMinutes(10), Mimerex.API.Utils.CacheUtil.SpecialCacheFlags.AutoUpdate);
        }

        private static string GetCacheKeyForLibCode(int appId)
        {
            return $"LibCode_App{appId}";
        }

        private string GetLibCodeInternal(int appId)
        {
            var script = scriptRepository.GetLibraryByAppId(appId);
            // Null when the app has no library script.
            return script is null ? null : script.Code;
        }
    }
}
