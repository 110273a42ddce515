/*
 * Describes one column field in the form editor: its placement through Order, Column and ColSpan,
 * the column it maps to, display flags and the suggestions offered for object classes.
 * SpecificColumnType drives the Is shortcut properties and the static IsStatic check.
 */
using Mimerex.WebApp.Models.Sections.FormEditor;
using System.Collections.Generic;
using static Mimerex.WebApp.Models.Database.tblDict;

namespace Mimerex.WebApp.ViewModels.Admin.FormEditor
{
    public class ColumnFieldViewModel : IFormEditorItemViewModel
    {
        public int Order { get; set; }

        public int? Column { get; set; }

        /// <summary>
        /// ColSpan has no initializer and starts at 0, unlike the section and text block items,
        /// which start at 2.
        /// </summary>
        public int ColSpan { get; set; }

        public string Title { get; set; }

        public int Id { get; set; }

        public string ColumnName { get; set; }

        public string TableName { get; set; }

        public string DataType { get; set; }

        public bool UseColumnValue { get; set; }

        public bool Multiline { get; set; }

        public bool IsNameShown { get; set; }

        public bool Required { get; set; }

        public List<SuggestDictModel> ObjectClassesSuggests { get; set; } = new List<SuggestDictModel>();

        public ColumnType Type { get; set; }

        public SpecificColumnType SpecificColumnType { get; set; }

        public string Variable { get; set; }

        /// <summary>
        /// Accepts any form editor item. It returns true only for a column field whose specific
        /// type is RequestName or RequestedFor, and false for any other item kind, such as a text
        /// block.
        /// </summary>
        public static bool IsStatic(IFormEditorItemViewModel model)
        {
            if (model is ColumnFieldViewModel columnFieldModel)
            {
                var type = columnFieldModel.SpecificColumnType;
                return type == SpecificColumnType.RequestName ||
                    type == SpecificColumnType.RequestedFor;
            }
            return false;
        }

        public bool IsNameColumn => SpecificColumnType == SpecificColumnType.RequestName;

        public bool IsRequestedForColumn => SpecificColumnType == SpecificColumnType.RequestedFor;

        public bool IsSLAColumn => SpecificColumnType == SpecificColumnType.SLA;

        public bool IsObjectsColumn => SpecificColumnType == SpecificColumnType.Objects;

        public bool IsCommentColumn => SpecificColumnType == SpecificColumnType.Comment;

        public bool IsTicketDescription => SpecificColumnType == SpecificColumnType.TicketDescription;

        /// <summary>
        /// A field is mandatory when its column type is Mandatory or when Required is set. For
        /// example, an Optional-typed column with Required=true still counts as mandatory.
        /// </summary>
        public bool IsMandatory => Type == ColumnType.Mandatory || Required;

        public override string ToString()
        {
            // Returns Title as it is, which is null when no title was set.
            return Title;
        }
    }
}
