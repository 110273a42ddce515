/*
 * Describes one person row in a suggestion list, with optional organization, tenant, portrait HTML
 * and availability details.
 */
namespace Mimerex.WebApp.ViewModels.SD.Ticket
{
    public class SuggestPersonViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string? Organization { get; set; }
        /// <summary>
        /// The setter is private, so Email cannot be assigned from outside this class.
        /// </summary>
        public string Email { get; private set; }
        public int? TenantId { get; set; } = null;
        public string Section { get; set; }

        public string ClassName { get; set; }

        public string PortraitHtml { get; set; }

        /// <summary>
        /// A row is of the Result type unless it is set otherwise.
        /// </summary>
        public Models.SuggestionRowType RowType { get; set; } = Models.SuggestionRowType.Result;

        public ViewModels.SD.Ticket.TicketStatusChange.AvailabilityInfoViewModel? Availability { get; set; }
        
    }
}
