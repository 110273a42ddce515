/*
 * Tabs of a detail view, numbered 0 to 9 by position, so inserting a member changes every later
 * value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Mimerex.WebApp.Models.Detail;

[SuppressMessage("Usage", "CA2211:Non-constant fields should not be visible", Justification = "This is basically a C# enum compiled as a JS numeric literal type")]
public enum DetailTabMode
{
    None,
    Communication,
    Important,
    Detailed,
    Attachments,
    Requester,
    Relations,
    RelationsMap,
    CommunicationDiary,
    Latest
}
