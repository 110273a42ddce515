/*
 * Emails a provider news item to people in every tenant's database. Execute first records the send
 * on the news row and stops there when multitenancy is off. Otherwise it opens each tenant's
 * connection in turn. It collects either administrator or all-user addresses according to SendTo,
 * then passes them to News.Send with a link that names the sending provider.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.SD;
using Mimerex.Global;
using Mimerex.Global.Connection;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.WebGrid;
using Mimerex.WebApp.Resources;
using Microsoft.Data.SqlClient;
using Dapper;
using System.Data.Common;

namespace Mimerex.WebApp.Models {
    public class ProviderNewsSendModel
    {
        public enum RecipientsKind
        {
            Administrators = 1,
            AllUsers = 2
        }
        
        public RecipientsKind SendTo { get; set; }   
        public int NewsId { get; set; }
        public bool Popup { get; set; }

        public ProviderNewsSendModel() {}
        public ProviderNewsSendModel(int newsId)
        {
            NewsId = newsId;
            // A news id alone defaults the audience to administrators.
            SendTo = RecipientsKind.Administrators;
        }
        
        public void Execute()
        {
            // The last-send stamp is written before any mail goes out, and also when multitenancy
            // is disabled and nothing is sent.
            Mimerex.WebApp.Models.Database.News.UpdateLastSend(NewsId);
            if (!Multitenant.IsEnabled)
                return;

            // The sender's tenant is resolved from the request host; its id travels in the link so
            // recipients in other tenants reach this provider's news.
            var currentProviderId = Multitenant.GetCurrentTenant(HttpContextExtensions.GetDnsSafeHost()).Id;
            foreach (var provider in Multitenant.AllTenants)
            {
                // One connection per tenant, opened and disposed within each iteration.
                using (var sqlConnection = new SqlConnection(provider.ConnectionString))
                {
                    sqlConnection.Open();
                
                    // Any SendTo other than Administrators, including an unset 0 from the
                    // parameterless constructor, takes the all-users query.
                    var emails = SendTo == RecipientsKind.Administrators
                        ? GetAllAdministratorsEmails(sqlConnection)
                        : GetAllUsersEmails(sqlConnection);
                    if (emails.Any())
                    {
                        // The base URL is read from the recipient tenant's own database. For news
                        // 5 sent from provider 3, the link ends in /ProviderNews/5?providerId=3.
                        var url = Db.GetWebAppUrl(sqlConnection, null);
                        var link = $"{url}/ProviderNews/{NewsId}?providerId={currentProviderId}";
                        Mimerex.API.SD.News.Send(NewsId, emails.ToList(), link);
                    }
                }
            }
        }

        /// <summary>
        /// Collects people holding a role with behavior 3. They must be active, not removed or
        /// hidden, have person behavior 1, have some email and have a login or account name. isnull
        /// prefers the primary email over Email2, and distinct collapses people with several
        /// matching roles into one address.
        /// </summary>
        private static IEnumerable<string> GetAllAdministratorsEmails(SqlConnection connection)
        {
            return connection.Query<string>(@"
            select distinct isnull(p.sPersonEmail, p.Email2) sPersonEmail
            from tRolePerson rp
            join tPerson p on rp.liRolePersonPersonId = p.iPersonId
            join tRole r on rp.liRolePersonRoleId = r.iRoleId and r.RoleBehaviorId = 3
            where p.dPersonRemoved is null 
                and p.bPersonAccountDisabled = 0 
                and p.bHidden = 0 
                and p.PersonBehaviorId = 1 
                and (p.sPersonEmail is not null or p.Email2 is not null)
                and (p.sPersonLogin is not null or p.SamAccountName is not null)");
        }
        
        /// <summary>
        /// Same person filters as the administrator query but without the role join, so every
        /// qualifying person's address is returned once.
        /// </summary>
        private static IEnumerable<string> GetAllUsersEmails(SqlConnection connection)
        {
            return connection.Query<string>(@"
            select distinct isnull(p.sPersonEmail, p.Email2) sPersonEmail
            from tPerson p
            where p.dPersonRemoved is null 
                and p.bPersonAccountDisabled = 0 
                and p.bHidden = 0 
                and p.PersonBehaviorId = 1 
                and (p.sPersonEmail is not null or p.Email2 is not null)
                and (p.sPersonLogin is not null or p.SamAccountName is not null)");
        }
    }
}
