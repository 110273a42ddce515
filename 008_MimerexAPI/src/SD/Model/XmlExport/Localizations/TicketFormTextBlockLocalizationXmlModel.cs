/*
 * Localized HTML text of a ticket form text block per locale.
 */
namespace Mimerex.API.SD.Model.XmlExport.Localizations
{
    public class TicketFormTextBlockLocalizationXmlModel : BaseLocalizationXmlModel
    {
        public string? TextHtml { get; set; }
    }
}
