/*
 * Per-locale versions of text fields that TicketStateXmlModel also carries under the same names:
 * approver message and requester notification templates, description, solver instructions and
 * state name.
 */
namespace Mimerex.API.SD.Model.XmlExport.Localizations
{
    public class TicketStateLocalizationXmlModel : BaseLocalizationXmlModel
    {
        public string? CustomMessageForApproverTemplate { get; set; }
        public string? CustomNotificationForRequesterTemplate { get; set; }
        public string? Description { get; set; }
        public string? SolverInstructions { get; set; }
        public string? TicketState { get; set; }
    }
}
