namespace Mimerex.API.AM.Model;

/// <summary>
/// Values of a value-list property (tblKindValue).
/// </summary>
public static class KindValue
{
    /// <summary>
    /// tblKindValue.KindValueBehaviorId: the meaning of a value whatever its localized text.
    /// </summary>
    public enum Behavior
    {
        /// <summary>Ownership: a monitor owned by its user.</summary>
        PersonalMonitor = 2
    }
}
