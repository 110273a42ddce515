/*
 * Builds the view models for the news panel and for the news management grid. NewsModel's
 * constructor loads the current person's news items and refreshes their cached values. It then
 * shifts their dates from UTC to the person's local time, crops each text and decides whether the
 * manage control is offered. Hide ends an item's display by setting its end date to the current
 * UTC time.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models
{
    public class NewsModel
    {
        public List<NewsToShow> News { get; set; }
        public bool ManageControl { get; set; }

        public NewsModel()
        {
            News = NewsToShow.Get(PersonPrincipal.CurrentPersonId).ToList();
            // Runs before the loop below, so it sees the dates as loaded, still in UTC.
            NewsToShow.UpdateCachedValues(News);
            foreach (var news in News)
            {
                news.CreatedDate = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(news.CreatedDate);
                if (news.ShowEndDate.HasValue)
                    news.ShowEndDate = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(news.ShowEndDate.Value);
                news.Text = StringLib.CropTextToFirstWhitespace(news.Text, 500, 30);
            }
            this.ManageControl = ShowManageControl();
        }
        /// <summary>
        /// Copies the references only; both models then share the same News list.
        /// </summary>
        public NewsModel(NewsModel model)
        {
            News = model.News;
            ManageControl = model.ManageControl;
        }

        /// <summary>
        /// True when the person holds any section role at all, or specifically the
        /// exceptional-solver section role.
        /// </summary>
        public static bool ShowManageControl()
        {
            return PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole()
                   || (PersonPrincipal.CurrentPerson.HaveAnySectionRole(tPerson.TicketRoles.SectionExceptionalSolver));
        }

        /// <summary>
        /// Loads the news row in the scope's transaction, stamps ShowEndDate with UtcNow and
        /// returns whatever Update reports.
        /// </summary>
        public static bool Hide(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                var newsToUpdate = scope.Connection.Get<Mimerex.WebApp.Models.Database.News>(id, scope.Transaction);
                newsToUpdate.ShowEndDate = System.DateTime.UtcNow;
                if (scope.Connection.Update(newsToUpdate, scope.Transaction))
                {
                    return true;
                }
                return false;
            }
        }
    }
    public class NewsManageModel
    {
        public NewsManageGrid Grid { get; set; }

        public NewsManageModel()
        {
            Grid = new NewsManageGrid(PersonPrincipal.CurrentPersonId);
            // Restores the grid's saved state right after construction, before the model is used.
            Grid.LoadState();
        }
        public NewsManageModel(NewsManageModel model)
        {
            Grid = model.Grid;
        }
    }
}
