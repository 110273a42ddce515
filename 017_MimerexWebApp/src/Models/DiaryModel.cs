/*
 * Diary list model: sets up an empty diary grid and a ticket id, where a missing or null id
 * becomes 0.
 */
namespace Mimerex.WebApp.Models
{
    public class DiaryModel : TicketListModel
    {
        public DiaryModel()
        {
            TicketId = 0;
            Grid = new Diary.DiaryGrid();
        }

        public DiaryModel(int? ticketId)
        {
            TicketId = ticketId.HasValue ? ticketId.Value : 0;
            Grid = new Diary.DiaryGrid();
        }
    }
}
