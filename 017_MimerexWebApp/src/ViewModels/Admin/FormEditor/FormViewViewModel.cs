/*
 * Holds the form editor items to render, which start empty, along with whether custom JavaScript
 * exists, its URL and the URL for editing the form.
 */
using Mimerex.WebApp.Models.Sections.FormEditor;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Admin.FormEditor
{
    public class FormViewViewModel
    {
        public List<IFormEditorItemViewModel> Items { get; set; } = new List<IFormEditorItemViewModel>();

        public bool HasCustomJavascript { get; set; }

        public string JavascriptUrl { get; set; }

        public string EditFormUrl { get; set; }       
    }
}
