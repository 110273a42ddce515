/*
 * Loads the subscribers of one ticket and syncs them against a new list of person ids. The
 * constructor reads the ticket's display name and the current subscriber list. UpdateSubscribers
 * compares that list with the requested one by person id only, using tPersonComparer, then inserts
 * the new subscriptions and deletes the dropped ones.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models
{
    public class SubscribersModel
    {
        public int TicketId { get; set; }
        public string FullTicketName { get; set; }
        public List<tPerson> Subscribers;
        public List<int> SubscriberIds;

        public SubscribersModel(int ticketId)
        {
            TicketId = ticketId;
            var ticket = tHdTicket.Get(ticketId);
            FullTicketName = ticket.sHdTicket + " (" + ticket.sHdTicketMessageTag + ")";

            using (var scope = ConnectionScope.Get())
            {
                string query = "select P.* from Subscriber left join tPerson P on PersonId = iPersonId where TicketId = @id order by P.sPerson";
                Subscribers = scope.Connection.Query<tPerson>(query, new { id = ticketId }, scope.Transaction).ToList();
            }
        }

        /// <summary>
        /// Takes comma-separated ids and relies on Subscribers loaded by the constructor. Example:
        /// current {1, 2} and "2,3" add 3 and delete 1. An empty string removes everyone. A
        /// non-numeric id makes int.Parse throw before any change is made.
        /// </summary>
        public void UpdateSubscribers(string newPersonIds)    
        {
            using (var scope = ConnectionScope.Get())
            {
                var newSubscribers = new List<tPerson>();
                if (!string.IsNullOrEmpty(newPersonIds))
                {
                    var ids = newPersonIds.Split(',').Select(id => int.Parse(id));
                    string query = "select P.* from tPerson P where iPersonId in @ids";
                    newSubscribers = scope.Connection.Query<tPerson>(query, new { ids = ids }, scope.Transaction).ToList();
                }

                var toAdd = newSubscribers.Except(Subscribers, new tPersonComparer()).ToList();
                var toDelete = Subscribers.Except(newSubscribers, new tPersonComparer()).ToList();

                foreach (var subscriber in toAdd)
                {
                    // Each new row is stamped with the current UTC time and the signed-in person
                    // as the one who subscribed them.
                    scope.Connection.Insert(new Subscriber()
                    {
                        PersonId = subscriber.iPersonId,
                        SinceDate = System.DateTime.UtcNow,
                        TicketId = this.TicketId,
                        SubscribedByPerson = PersonPrincipal.CurrentPersonId
                    });
                }

                var personIds = toDelete.Select(p => p.iPersonId).ToList();
                // The delete runs only when there is something to remove.
                if (personIds.Count > 0)
                {
                    var query = "delete from Subscriber where TicketId=@TicketId and PersonId in @personIds";
                    scope.Connection.Execute(query, new { TicketId = this.TicketId, personIds = personIds });
                }
            }
        }
    }

    /// <summary>
    /// Compares persons by iPersonId alone, so two separately loaded objects for the same person
    /// count as equal in Except.
    /// </summary>
    class tPersonComparer : IEqualityComparer<tPerson>
    {
        public bool Equals(tPerson x, tPerson y)
        {
            return x.iPersonId == y.iPersonId;
        }

        public int GetHashCode(tPerson obj)
        {
            return obj.iPersonId.GetHashCode();
        }
    }
}
