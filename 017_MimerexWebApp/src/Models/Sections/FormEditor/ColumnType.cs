/*
 * Column kinds in the form editor, numbered 0 to 6 by position, so only appending keeps existing
 * numbers unchanged.
 */
using System.Diagnostics.CodeAnalysis;

namespace Mimerex.WebApp.Models.Sections.FormEditor;

[SuppressMessage("Usage", "CA2211:Non-constant fields should not be visible", Justification = "This is basically a C# enum compiled as a JS numeric literal type")]
public enum ColumnType
{
    None,
    System,
    Mandatory,
    Common,
    OnlyFormColumn,
    FormSection,
    TextBlock,
}
