/*
 * Localized email template subject and text body for the inherited LocaleId.
 */
namespace Mimerex.API.SD.Model.XmlExport.Localizations
{
    public class EmailTemplateLocalizationXmlModel : BaseLocalizationXmlModel
    {
        public string? Subject { get; set; }
        public string? TextBody { get; set; }
    }
}
