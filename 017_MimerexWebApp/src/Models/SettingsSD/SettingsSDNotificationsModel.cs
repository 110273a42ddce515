/*
 * Loads and saves the default service desk notification switches and the HTML headers used for
 * notifications. The switches live in the tHdSectionPerson row whose section id and person id are
 * both NULL, and the headers in the tProperty rows HTMLDefaultHeader and HTMLHeader. Get reads
 * that row, falls back to constructor defaults, pivots the two header properties into one object
 * and checks Teams notification rights when AzureADHelper.ShouldUseAADLogin is true. Save upserts
 * the default row and the HTMLHeader property.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;

namespace Mimerex.WebApp.Models.SettingsSD
{
    /// <summary>
    /// Property names match the tHdSectionPerson column names, which is how Dapper fills them from
    /// the SELECT in Get.
    /// </summary>
    public class SettingsSDNotificationsModel
    {
        public bool bHdSectionPersonNotifySolverOnHdTicketPassed { get; set; }
        public bool bHdSectionPersonNotifySolverOnHdTicketCreated { get; set; }
        public bool bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged { get; set; }
        public bool bHdSectionPersonNotifySolverOnHdTicketOpen { get; set; }
        public bool bHdSectionPersonNotifySolverOnNewMessageReceived { get; set; }
        public bool bHdSectionPersonNotifyUserOnHdTicketCreated { get; set; }
        public bool bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged { get; set; }
        public bool bHdSectionPersonNotifyUserOnHdTicketResolved { get; set; }
        public bool bHdSectionPersonNotifyUserOnHdTicketSolverOpen { get; set; }
        public bool bNotifySolverOnHdTicketReturnedToOperators { get; set; }
        /// <summary>
        /// Not a column: Get sets it after the queries, and it stays false unless AAD login is in
        /// use and a required Teams role is missing.
        /// </summary>
        public bool TeamsNotificationsMissingRights { get; set; }

        public NotificationStyle notificationStyle { get; set; }

        /// <summary>
        /// Defaults used when no default row exists yet; every switch starts on except the
        /// section-changed one.
        /// </summary>
        public SettingsSDNotificationsModel()
        {
            bHdSectionPersonNotifySolverOnHdTicketPassed = true;
            bHdSectionPersonNotifySolverOnHdTicketCreated = true;
            bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = false;
            bHdSectionPersonNotifySolverOnHdTicketOpen = true;
            bHdSectionPersonNotifySolverOnNewMessageReceived = true;
            bHdSectionPersonNotifyUserOnHdTicketCreated = true;
            bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged = true;
            bHdSectionPersonNotifyUserOnHdTicketResolved = true;
            bHdSectionPersonNotifyUserOnHdTicketSolverOpen = true;
            bNotifySolverOnHdTicketReturnedToOperators = true;
        }
        /// <summary>
        /// Property names match the pivoted column names, so Dapper maps the single pivot row onto
        /// them.
        /// </summary>
        public class NotificationStyle
        {

            public string? HTMLDefaultHeader { get; set; }
            public string? HTMLHeader { get; set; }
        }
        public static SettingsSDNotificationsModel Get()
        {
            SettingsSDNotificationsModel settingsSDNotifications = new SettingsSDNotificationsModel();
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // FirstOrDefault returns null when no default row exists, which replaces the
                // instance built above.
                settingsSDNotifications = scope.Connection.Query<SettingsSDNotificationsModel>(
                    @"
SELECT bHdSectionPersonNotifySolverOnHdTicketPassed
      ,bHdSectionPersonNotifySolverOnHdTicketCreated
      ,bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged
      ,bHdSectionPersonNotifySolverOnHdTicketOpen
      ,bHdSectionPersonNotifySolverOnNewMessageReceived
      ,bHdSectionPersonNotifyUserOnHdTicketCreated
      ,bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged
      ,bHdSectionPersonNotifyUserOnHdTicketResolved
      ,bHdSectionPersonNotifyUserOnHdTicketSolverOpen
      ,bNotifySolverOnHdTicketReturnedToOperators
  FROM tHdSectionPerson
  WHERE liHdSectionPersonHdSectionId IS NULL AND liHdSectionPersonPersonId IS NULL",
                    transaction: scope.Transaction).FirstOrDefault();
                // Without this fallback, the notificationStyle assignment below would throw on a
                // missing row; the fresh instance carries the constructor defaults.
                if (settingsSDNotifications == null)
                {
                    settingsSDNotifications = new SettingsSDNotificationsModel();
                }
                // The pivot turns up to two property rows into one row with a column per name,
                // with max picking the value; a missing property leaves its column NULL, and
                // duplicate rows collapse to the greatest string.
                settingsSDNotifications.notificationStyle =
                scope.Connection.Query<NotificationStyle>(@"select [HTMLDefaultHeader], [HTMLHeader] from (
select sProperty, sPropertyValue
            from tProperty p
            where sProperty = 'HTMLDefaultHeader' or sProperty = 'HTMLHeader'
        ) pb pivot(
            max(sPropertyValue)
            for sProperty in ([HTMLDefaultHeader],[HTMLHeader])
) p",
                    transaction: scope.Transaction).FirstOrDefault();
            }

            // && short-circuits, so the tenant and role lookup runs only when AAD login is in use;
            // otherwise the flag is false.
            settingsSDNotifications.TeamsNotificationsMissingRights = AzureADHelper.ShouldUseAADLogin && HaveTeamsNotificationsMissingRights();

            return settingsSDNotifications;
        }
        /// <summary>
        /// Looks up the current person's tenant (GetValueOrDefault passes 0 when no tenant id is
        /// set) and asks for the role ids assigned to the Teams notification application there,
        /// using null when no tenant is found. It returns true when either of the two required ids
        /// is absent, so both must be present to get false.
        /// </summary>
        public static bool HaveTeamsNotificationsMissingRights()
        {
            var tenant = MSEntraTenant.GetById(PersonPrincipal.CurrentPerson.AzureAdTenantId.GetValueOrDefault());
            var rights = Mimerex.API.Internal.ApplicationToken.GetAssignedApplicationRoleIds(Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.TeamsNotification, tenant?.AzureTenantId);
            return !rights.Contains("e12dae10-5a57-4817-b79d-dfbec5348930") || !rights.Contains("9ce09611-f4f7-4abd-a629-a05450422a97");
        }

        /// <summary>
        /// Writes the notification switches and then the HTMLHeader property with two statements on
        /// the scope's transaction; HTMLDefaultHeader is not written.
        /// </summary>
        public static bool Save(SettingsSDNotificationsModel model)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // An update-then-insert upsert in one batch: the first Save creates the default
                // row with NULL section and person ids, and later saves overwrite it. If several
                // default rows exist, the UPDATE sets them all.
                scope.Connection.Query(@"UPDATE tHdSectionPerson SET bHdSectionPersonNotifySolverOnHdTicketPassed = @solverTicketPassed
      ,bHdSectionPersonNotifySolverOnHdTicketCreated = @solverTicketCreated
      ,bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = @solverSectionChanged
      ,bHdSectionPersonNotifySolverOnHdTicketOpen = @solverTicketOpen
      ,bHdSectionPersonNotifySolverOnNewMessageReceived = @solverMessageReceived
      ,bHdSectionPersonNotifyUserOnHdTicketCreated = @userTicketCreated
      ,bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged = @userDeadlineChanged
      ,bHdSectionPersonNotifyUserOnHdTicketResolved = @userTicketResolved
      ,bHdSectionPersonNotifyUserOnHdTicketSolverOpen = @userSolverOpen
      ,bNotifySolverOnHdTicketReturnedToOperators = @returned  WHERE liHdSectionPersonHdSectionId IS NULL AND liHdSectionPersonPersonId IS NULL
                                         IF @@ROWCOUNT = 0
                                         INSERT INTO tHdSectionPerson(liHdSectionPersonHdSectionId, 
liHdSectionPersonPersonId,
bHdSectionPersonNotifySolverOnHdTicketPassed,
bHdSectionPersonNotifySolverOnHdTicketCreated,
bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged,
bHdSectionPersonNotifySolverOnHdTicketOpen,
bHdSectionPersonNotifySolverOnNewMessageReceived,
bHdSectionPersonNotifyUserOnHdTicketCreated,
bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged,
bHdSectionPersonNotifyUserOnHdTicketResolved,
bHdSectionPersonNotifyUserOnHdTicketSolverOpen,
bNotifySolverOnHdTicketReturnedToOperators
) VALUES(NULL, NULL, @solverTicketPassed, @solverTicketCreated, @solverSectionChanged, @solverTicketOpen, @solverMessageReceived, @userTicketCreated,
@userDeadlineChanged, @userTicketResolved, @userSolverOpen, @returned)",
                    new
                    {
                        solverTicketPassed = model.bHdSectionPersonNotifySolverOnHdTicketPassed,
                        solverTicketCreated = model.bHdSectionPersonNotifySolverOnHdTicketCreated,
                        solverSectionChanged = model.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged,
                        solverTicketOpen = model.bHdSectionPersonNotifySolverOnHdTicketOpen,
                        solverMessageReceived = model.bHdSectionPersonNotifySolverOnNewMessageReceived,
                        userTicketCreated = model.bHdSectionPersonNotifyUserOnHdTicketCreated,
                        userDeadlineChanged = model.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged,
                        userTicketResolved = model.bHdSectionPersonNotifyUserOnHdTicketResolved,
                        userSolverOpen = model.bHdSectionPersonNotifyUserOnHdTicketSolverOpen,
                        returned = model.bNotifySolverOnHdTicketReturnedToOperators
                    },
                    transaction: scope.Transaction);
                // The same upsert for HTMLHeader. model.notificationStyle must be non-null, or
                // reading HTMLHeader throws before the query runs, and a null header is stored as
                // NULL.
                scope.Connection.Query(@"UPDATE tProperty SET sPropertyValue = @htmlHeader where sProperty = 'HTMLHeader'
                                         IF @@ROWCOUNT = 0
                                         INSERT INTO tProperty(sProperty, sPropertyValue) VALUES('HTMLHeader', @htmlHeader)",
                    new
                    {
                        htmlHeader = model.notificationStyle.HTMLHeader
                    },
                    transaction: scope.Transaction);
            }
            // Returns true whenever neither statement threw, and database errors reach the caller
            // as exceptions.
            return true;
        }
    }
}
