namespace Mimerex.API.Common.Model.CustomApps;

/// <summary>
/// The kind of record an entity command or tab of a custom app belongs to.
/// </summary>
public enum Entity
{
    Ticket,
    Object,
    Generic
}
