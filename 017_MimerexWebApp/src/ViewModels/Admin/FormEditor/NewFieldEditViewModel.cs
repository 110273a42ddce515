/*
 * Carries the data for creating or editing a custom field: its column id and title, its type as
 * chosen from TypeList, an optional role and precision, a description, and its values both as
 * items and as one string.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Admin.FormEditor
{
    public class NewFieldEditViewModel
    {
        public bool IsNew { get; set; }

        public int iColumnId { get; set; }

        public string sTitle { get; set; }

        public string TypeName { get; set; }

        public IEnumerable<SelectListItem> TypeList { get; set; }

        /// <summary>
        /// IsBit starts as true, and ColumnValues starts as an empty list.
        /// </summary>
        public bool IsBit { get; set; } = true;

        public IEnumerable<CustomValueFieldViewModel> ColumnValues { get; set; } = new List<CustomValueFieldViewModel>();

        public int? RoleId { get; set; }

        public int? Precision { get; set; }

        public string mDescription { get; set; }

        public bool Multiline { get; set; }

        public bool AllowDifferentValues { get; set; }

        public string ColumnValuesString { get; set; }

        public bool ShowDragAndDropEditor { get; set; }

        public bool Localize { get; set; }
    }
}
