/*
 * Localized ticket type name for the inherited LocaleId attribute.
 */
namespace Mimerex.API.SD.Model.XmlExport.Localizations
{
    public class TicketTypeLocalizationXmlModel : BaseLocalizationXmlModel
    {
        public string? TicketType { get; set; }
    }
}
