namespace Mimerex.WebApp.Models.Sections.FormEditor;

/// <summary>
/// This corresponds with <c>flsx_tHdSecFormLayout_Type</c> database table.
/// </summary>
public enum SpecificColumnType
{
    /// <summary>
    /// The values must match the ids in the table named above.
    /// </summary>
    Common = 0,
    RequestName = 1,
    Objects = 2,
    SLA = 3,
    RequestedFor  = 4,
    Comment = 5,
    TicketDescription = 6,
}
