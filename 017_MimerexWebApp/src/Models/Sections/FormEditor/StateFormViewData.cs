/*
 * Read-only view data after construction, since every property is init-only. Items starts as an
 * empty list.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Sections.FormEditor
{
    public class StateFormViewData
    {
        public List<ItemModel> Items { get; init; } = [];
        public bool HasCustomJavascript { get; init; }
        public string JavascriptUrl { get; init; }
        public string EditorFormUrl { get; init; }
    }
}
