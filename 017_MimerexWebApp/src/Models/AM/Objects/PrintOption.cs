
/*
 * Chooses between a report template and an asset label template when printing.
 */
namespace Mimerex.WebApp.Models.AM.Objects
{
    public enum PrintOption
    {
        ReportTemplate,
        AssetLabelTemplate
    }
}
