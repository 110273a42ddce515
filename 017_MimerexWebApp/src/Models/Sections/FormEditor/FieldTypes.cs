/*
 * Field data types in the form editor, numbered 1 to 7, so 0 matches no member.
 */
using System.Diagnostics.CodeAnalysis;

namespace Mimerex.WebApp.Models.Sections.FormEditor;

[SuppressMessage("Usage", "CA2211:Non-constant fields should not be visible", Justification = "This is basically a C# enum compiled as a JS numeric literal type")]
public enum FieldTypes
{
    Int = 1,
    Float,
    Text,
    DateTime,
    Choice,
    Date,
    User
}
