/*
 * Localized name of a ticket form section for the inherited LocaleId.
 */
namespace Mimerex.API.SD.Model.XmlExport.Localizations
{
    public class TicketFormSectionLocalizationXmlModel : BaseLocalizationXmlModel
    {
        public string? Name { get; set; }
    }
}
