/*
 * Holds standard ticket values with init-only setters, so they are fixed once the object is
 * created. A null nullable id means that no value was given.
 */
namespace Mimerex.WebApp.Models.Admin.FormEditor;

public class StandardColumnValues
{
    public int? RequestedForPersonId { get; init; }

    public string Objects { get; init; }

    public int? SlaId { get; init; }

    public int? RelatedAccountId { get; init; }
    public string DeviceCode { get; init; }

    public int? PriorityId { get; init; }

    public int? ImpactId { get; init; }

    public int? UrgencyId { get; init; }

    public int? SolverOrder { get; init; }

    public string Group { get; init; }

    public string InternalTargetName { get; init; }
}
