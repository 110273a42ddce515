/*
 * Backs the admin script pages by routing every operation through one script service that each
 * instance builds for itself. The operations create a script from a template, rename, delete,
 * check names, load a script for editing with its compile diagnostics, and save and recompile
 * code. Every method works on entities it gets from the mapper or the service. None of them reads
 * the script fields this class inherits. Name checks run before saving, and each load for editing
 * compiles the stored code again.
 */
using System.Data;
using System.Runtime.Loader;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Mimerex.Apps.Model;
using Mimerex.Context;
using Mimerex.Global;
using Mimerex.WebApp.Mappers.Common;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using static System.Net.Mime.MediaTypeNames;

namespace Mimerex.WebApp.Models.Admin.Scripts
{
    public class ScriptModel : API.Common.Model.Database.Script
    {
        private IScriptService scriptService = new ScriptService();

        public API.Common.Model.Database.App Application { get; set; }

        public int CreateOrUpdate(NewScriptViewModel model)
        {
            var newScript = ScriptMapper.NewScriptToScript(model);
            newScript.LastChanged = DateTime.UtcNow;
            // The script is marked compilable on creation, before any compile has run.
            newScript.IsCompilable = true;
            // The template is chosen by matching its enum value, as an int, to TemplateType, and
            // its name token is filled with model.Name. For example, the library template with the
            // name "Helpers" yields "public class Helpers { }" and sets IsLibCode to true. If no
            // template matches, Code becomes null and IsLibCode becomes false. Each read of
            // Templates builds a new list, so this line and the next each build one.
            newScript.Code = ScriptTemplates.Templates.FirstOrDefault(x => (int)x.Type == model.TemplateType)?.GetFinalCode(model.Name);
            newScript.IsLibCode = ScriptTemplates.Templates.FirstOrDefault(x => (int)x.Type == model.TemplateType)?.IsLibCode ?? false;

            scriptService.UpdateOrCreate(newScript);

            // The id is read only after UpdateOrCreate, so it holds whatever the service set while
            // saving.
            return newScript.id;
        }

        public void Delete(int id)
        {
            scriptService.Delete(id);
        }

        public bool IsNameAlreadyUsed(int appId, int? scriptId, string name)
        {
            return scriptService.IsNameAlreadyUsed(appId, scriptId, name);
        }

        internal bool IsNameValid(string name) => scriptService.IsNameValid(name);

        internal void Rename(RenameScriptViewModel viewModel)
        {
            // Rename loads the full entity, applies only the view model's changes, and saves the
            // whole entity back.
            var script = scriptService.GetById(viewModel.ScriptId);
            ScriptMapper.ApplyRenameScriptViewModel(viewModel, script);
            scriptService.UpdateOrCreate(script);
        }

        public EditScriptViewModel ToEditScriptViewModel(int scriptId)
        {
            var script = scriptService.GetById(scriptId);

            var retVal = ScriptMapper.ToEditScriptViewModel(script);

            // Compiling happens on every load for editing, so the diagnostics always match the
            // stored code.
            IEnumerable<CompilationModel> compilations = scriptService.Compile(script);

            if (compilations != null && compilations.Any())
            {
                // Errors and warnings are serialized as separate JSON arrays. Diagnostics of any
                // other severity are dropped. If the compile returns null or nothing, both fields
                // keep the values the mapper gave them.
                retVal.Errors = JsonConvert.SerializeObject(compilations.Where(c => c.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Error));
                retVal.Warnings = JsonConvert.SerializeObject(compilations.Where(c => c.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Warning));
            }

            return retVal;
        }

        public void CheckScriptName(ModelStateDictionary state, string name, int appId, int? scriptId)
        {
            // Only the first failing check adds an error, and every error goes under the "Name"
            // key. An empty name is never checked for format, and a badly formed name is never
            // checked for uniqueness.
            if (String.IsNullOrEmpty(name))
            {
                state.AddModelError("Name", Localization.FillInThisField);
            }
            else if (!IsNameValid(name))
            {
                state.AddModelError("Name", Localization.WrongFormat);
            }
            else if (IsNameAlreadyUsed(appId, scriptId, name))
            {
                state.AddModelError("Name", Localization.ScriptWithThisNameAlreadyExists);
            }
        }

        public IEnumerable<CompilationModel> SaveAndCompile(int id, string code)
        {
            var script = scriptService.GetById(id);
            // The new code is saved before compiling, so it is stored even when the compile
            // reports errors. IsCompilable is not changed here.
            script.Code = code;
            scriptService.UpdateOrCreate(script);

            return scriptService.Compile(script);
        }
    }
}
