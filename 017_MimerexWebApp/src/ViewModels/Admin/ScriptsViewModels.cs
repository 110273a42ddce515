/*
 * View models for the application scripts screens. A new-script form takes its template choices
 * from ScriptTemplates.Templates. An edit form carries code with Errors and Warnings text, a
 * rename form carries ids and a name, and a list page builds its grid for one application id.
 */
using Mimerex.WebApp.Models.Admin.Applications;
using Mimerex.WebApp.Models.Admin.Scripts;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.ViewModels.Admin
{
    public class NewScriptViewModel
    {
        public int AppId { get; set; }
        public string Name { get; set; }
        public IEnumerable<SelectListItem> Templates { get; set; }
        public IEnumerable<object> TemplateNames { get; set; }
        public int TemplateType { get; set; }

        public NewScriptViewModel()
        {
            var templateType = ScriptTemplateType.Empty;
            // Templates and TemplateNames are LINQ queries that stay unevaluated, so each
            // enumeration reruns them over ScriptTemplates.Templates. Each option Value is the
            // template type as an integer string, which matches the int TemplateType that a post
            // binds.
            Templates = ScriptTemplates.Templates.Select(t => new SelectListItem
            {
                Value = ((int)t.Type).ToString(),
                Text = t.SelectName,
                Selected = t.Type == templateType
            });
            TemplateNames = ScriptTemplates.Templates.Select(x => new
            {
                x.Type,
                x.Name,
            });
            // The default Name is taken from the Empty template. Templates must therefore contain
            // one entry of that type for construction to succeed.
            Name = ScriptTemplates.Templates.FirstOrDefault(x => x.Type == templateType).Name;
        }
        /// <summary>
        /// Runs the parameterless constructor first, so the templates and the default name are set
        /// before AppId.
        /// </summary>
        public NewScriptViewModel(int appId) : this()
        {
            AppId = appId;
        }
    }

    public class EditScriptViewModel
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public bool IsLibCode { get; set; }
        public bool IsPopup { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Errors { get; set; }
        public string Warnings { get; set; }
    }

    public class RenameScriptViewModel
    {
        public int ScriptId { get; set; }
        public int AppId { get; set; }
        public string Name { get; set; }

        public RenameScriptViewModel() { }
        public RenameScriptViewModel(int appId, int scriptId, string name)
        {
            AppId = appId;
            ScriptId = scriptId;
            Name = name;
        }
    }

    public class ScriptsViewModel
    {
        public ScriptsGrid Grid { get; set; }
        
        public API.Common.Model.Database.App Application { get; set; }

        public ScriptsViewModel(AppModel app)
        {
            Application = app;
            Grid = new ScriptsGrid(app.id);
        }
    }
}
