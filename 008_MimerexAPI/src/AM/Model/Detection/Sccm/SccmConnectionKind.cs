/*
 * Two Sccm connection kinds, numbered 1 and 2, so the default 0 has no name.
 */
namespace Mimerex.API.AM.Model.Detection.Sccm
{
    public enum SccmConnectionKind
    {
        AdministrationService = 1,
        Database = 2,
    }
}
