/*
 * Compiles, validates, saves and looks up the scripts of an application. An ordinary script is
 * compiled alone. Library code triggers a compile of the whole application, a summary of the
 * scripts that failed, and then a compile of the library script itself. Library code text is
 * cached per application for ten minutes, and saving a library script evicts that cache entry.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Internal;
using Mimerex.API.Utils;
using Mimerex.Apps;
using Mimerex.Apps.Model;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.CodeAnalysis.CSharp;

namespace Mimerex.WebApp.Service.Common
{
    public class ScriptService : Interfaces.IScriptService
    {
        /// <summary>
        /// The compiler is requested from the provider on each access, so the library path of
        /// Compile asks for it twice.
        /// </summary>
        private ICompiler Compiler => compilerProvider.GetCompiler();

        /// <summary>
        /// These are public fields holding default instances, so other code can replace the
        /// repository or the compiler provider.
        /// </summary>
        public IScriptRepository scriptRepository = new ScriptRepository();

        public ICompilerProvider compilerProvider = new CompilerProvider();

        /// <summary>
        /// The result lists errors followed by warnings. Union drops items that compare equal, and
        /// a null compile result gives an empty list.
        /// </summary>
        public IEnumerable<CompilationModel> Compile(Script model)
        {
            if (model.IsLibCode == false)
            {
                var result = this.Compiler.Compile(model);
                // For example, errors null and warnings [w] give [w]; both null give [].
                return result?.CompilationErrors?.Union(result?.CompilationWarnings ?? []) ?? result?.CompilationWarnings ?? [];
            }

            var scripts = this.scriptRepository.GetByAppId(model.AppId);
            var compiledContent = this.Compiler.CompileApp(model.AppId);

            List<string> failedCompilationScripts = [];
            foreach (var result in compiledContent)
            {
                // First throws InvalidOperationException if the app compile returns an id that has
                // no matching script from the repository.
                var script = scripts.Where(s => s.id == result.Key).First();
                // Failing scripts marked as not compilable are not reported.
                if (result.Value.CompilationSucceeded == false && script.IsCompilable)
                {
                    failedCompilationScripts.Add(script.Name);
                }
            }
            var compiledLibCode = this.Compiler.Compile(model);

            var libCodeErrors = compiledLibCode?.CompilationErrors;
            if (failedCompilationScripts.Any())
            {
                // The message is the localized prefix followed by the names, e.g. "A, B" for two
                // failed scripts.
                var message = Localization.CouldntCompileFollowingScripts + string.Join(", ", failedCompilationScripts);
                // The summary of failed scripts is attached to the library errors, or returned as the
                // only error when the library compile produced no error list.
                libCodeErrors = (libCodeErrors ?? [])
                    .Append(new CompilationModel() { Column = 0, Row = 0, FullText = message, Text = message });
            }
            return libCodeErrors?.Union(compiledLibCode?.CompilationWarnings ?? []) ?? compiledLibCode?.CompilationWarnings ?? [];
        }

        /// <summary>
        /// An unknown id throws instead of being ignored.
        /// </summary>
        public void Delete(int scriptId)
        {
            var model = scriptRepository.GetById(scriptId);
            if (model == null)
            {
                throw new InvalidOperationException($"Script with {nameof(scriptId)}: {scriptId} was not found.");
            }
            scriptRepository.Delete(model);
        }

        /// <summary>
        /// Ids of zero or below are rejected before the repository is queried.
        /// </summary>
        public Script GetById(int scriptId)
        {
            if (scriptId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(scriptId));
            }
            return scriptRepository.GetById(scriptId);
        }

        /// <summary>
        /// The application must exist. Its absence throws ArgumentOutOfRangeException, whose text
        /// goes into the parameter-name argument.
        /// </summary>
        public bool IsNameAlreadyUsed(int appId, int? scriptId, string name)
        {
            var app = Application.GetById(appId);
            if (app == null)
            {
                throw new ArgumentOutOfRangeException($"Application with {nameof(appId)}: {appId} was not found.");
            }
            return scriptRepository.IsNameAlreadyUsed(appId, scriptId, name);
        }

        /// <summary>
        /// Uses Roslyn's identifier rules, so "MyScript" passes and "1Script" fails.
        /// </summary>
        public bool IsNameValid(string name)
        {
            return SyntaxFacts.IsValidIdentifier(name);
        }

        /// <summary>
        /// Checks name uniqueness within the app, then that the name is a valid identifier. It then
        /// stamps LastChanged in UTC and creates the script when id is 0, updating it otherwise. A
        /// library save evicts the cached library code so that the next GetLibCode reloads it.
        /// </summary>
        public Script UpdateOrCreate(Script scriptModel)
        {
            if (scriptModel == null)
            {
                throw new ArgumentNullException(nameof(scriptModel));
            }

            if (scriptRepository.IsNameAlreadyUsed(scriptModel.AppId, scriptId: scriptModel.id, name: scriptModel.Name))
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
                CacheUtil.RemoveItem(GetCacheKeyForLibCode(scriptModel.AppId));
            }

            return scriptModel;
        }

        /// <summary>
        /// The key, e.g. "LibCode_App5", is the one UpdateOrCreate evicts. Within ten minutes,
        /// edits made outside UpdateOrCreate are not seen.
        /// </summary>
        public string GetLibCode(int appId)
        {
            var cached = CacheUtil.GetOrCreateCachedItem(GetCacheKeyForLibCode(appId), () => GetLibCodeInternal(appId),
                TimeSpan.FromMinutes(10));
            return cached;
        }

        private static string GetCacheKeyForLibCode(int appId) => $"LibCode_App{appId}";

        /// <summary>
        /// Returns null when the app has no library script.
        /// </summary>
        private string GetLibCodeInternal(int appId)
        {
            var result = scriptRepository.GetLibraryByAppId(appId);
            if(result == null)
            {
                return null;
            }
            return result.Code;
        }
    }
}
