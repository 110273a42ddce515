using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The web app's news row: the News table class of 008 with the reads and writes the web app's
    /// news models call.
    /// </summary>
    [Table("dbo.News")]
    public class News : API.Common.Model.Database.News
    {
        public static News GetById(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Get<News>(id, scope.Transaction);
            }
        }

        /// <summary>
        /// Stamps the news as sent now (UTC); the news list shows it as the last-sent date.
        /// </summary>
        public static void UpdateLastSend(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute("UPDATE News SET SentDate = GETUTCDATE() WHERE id = @id", new { id }, scope.Transaction);
            }
        }
    }
}
