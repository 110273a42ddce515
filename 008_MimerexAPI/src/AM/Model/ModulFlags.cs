namespace Mimerex.API.AM.Model;

/// <summary>
/// tblHistory.intFlags of the records written by AM modules.
/// </summary>
public enum ModulFlags
{
    /// <summary>A relation copied to a new object from its template.</summary>
    FLAG_NODERELATION_FROM_TEMPLATE = 3072
}
