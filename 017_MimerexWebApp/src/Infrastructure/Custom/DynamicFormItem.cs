/*
 * Holds the data of one dynamic form item, either a label or a control, plus string constants
 * naming the item kinds and the control kinds.
 */
using System.Collections.Generic;


namespace Mimerex.WebApp.Infrastructure.Custom
{
    public class DynamicFormItem
    {
        public string type;
        public string ctrl;
        public string name;
        public string required;
        public string text;
        public bool includeInBody;
        /// <summary>
        /// Nullable, so null means no column is set.
        /// </summary>
        public int? column;
        public IDictionary<string, string> controls;
        public System.Collections.Generic.IEnumerable<string> visibleFields;
        /// <summary>
        /// Any non-null required value counts as required, whatever its text.
        /// </summary>
        public bool IsRequired => required != null;

        public class Types
        {
            /// <summary>
            /// These are static fields rather than constants, so unlike ControlTypes they cannot be
            /// used as switch case labels.
            /// </summary>
            public static string Label = "label";
            public static string Control = "control";
        }

        public class ControlTypes
        {
            public const string Text = "text";
            public const string Number = "number";
            public const string Double = "double";
            public const string DateTime = "datetime";
            public const string CheckboxList = "checkbox-list";
            public const string RadioList = "radio-list";
            public const string CustomValues = "custom-values";
            public const string ColumnsControl = "columns-control";
            public const string Checkbox = "checkbox";
            public const string Section = "section";
            public const string Upload = "upload";
        }
    }
}
