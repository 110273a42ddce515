/*
 * Reads and saves the signed-in person's notification flags, one row per service plus one general
 * row. GetNotification either loads the row or returns a new one with its default id. Update then
 * picks UPDATE or INSERT from that id. Both methods take the person from
 * PersonPrincipal.CurrentPersonId rather than from the model. A general row travels as section 0
 * in the model and as NULL in the database. Each call opens its own ConnectionScope and runs its
 * statement on that scope's transaction.
 */
using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The signed-in person's own notification settings: one tHdSectionPerson row per service, and
    /// one without a service for the person's general setting.
    /// </summary>
    public static class tHdSectionPersonTable
    {
        /// <summary>
        /// Static members in this extension block are called on the type itself, as
        /// tHdSectionPerson.GetNotification(...) and tHdSectionPerson.Update(...).
        /// </summary>
        extension(tHdSectionPerson)
        {
            /// <summary>
            /// The person's row for the service (null: the general one); a new, unsaved row when
            /// there is none yet.
            /// </summary>
            public static tHdSectionPerson GetNotification(int? sectionId)
            {
                // The query runs on the scope's connection and passes scope.Transaction, so it
                // sees the work of a surrounding transaction if there is one.
                using (var scope = ConnectionScope.Get())
                {
                    // SQL NULL never equals NULL, so the general row needs its own branch. With
                    // sectionId null, only the rows whose section is NULL match. With sectionId 5,
                    // only section 5 matches. When no row is found, the new model gets section 0
                    // for the general case and keeps its default id, so a later Update inserts it.
                    return scope.Connection.QueryFirstOrDefault<tHdSectionPerson>(@"
                        SELECT TOP 1 * FROM tHdSectionPerson
                        WHERE liHdSectionPersonPersonId = @personId
                            AND ((@sectionId IS NULL AND liHdSectionPersonHdSectionId IS NULL) OR liHdSectionPersonHdSectionId = @sectionId)",
                        new { personId = PersonPrincipal.CurrentPersonId, sectionId }, scope.Transaction)
                        ?? new tHdSectionPerson { liHdSectionPersonHdSectionId = sectionId ?? 0 };
                }
            }

            /// <summary>
            /// Saves the flags of the person's row; a row not saved yet is added for the signed-in
            /// person (service 0: the general row).
            /// </summary>
            public static void Update(tHdSectionPerson model)
            {
                // The same parameter object serves both statements. A section of 0 or less becomes
                // NULL, which matches the form GetNotification looks for. For example,
                // GetNotification(null) yields section 0, and Update writes NULL. The person
                // always comes from the signed-in principal.
                var parameters = new
                {
                    id = model.iHdSectionPersonId,
                    personId = PersonPrincipal.CurrentPersonId,
                    sectionId = model.liHdSectionPersonHdSectionId > 0 ? model.liHdSectionPersonHdSectionId : (int?)null,
                    model.bHdSectionPersonNotifySolverOnHdTicketCreated,
                    model.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged,
                    model.bHdSectionPersonNotifySolverOnHdTicketOpen,
                    model.bHdSectionPersonNotifySolverOnHdTicketPassed,
                    model.bHdSectionPersonNotifySolverOnNewMessageReceived,
                    model.bHdSectionPersonNotifyUserOnHdTicketCreated,
                    model.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged,
                    model.bHdSectionPersonNotifyUserOnHdTicketResolved,
                    model.bHdSectionPersonNotifyUserOnHdTicketSolverOpen,
                    model.bNotifySolverOnHdTicketReturnedToOperators
                };
                // Only one statement runs per call, on the scope's connection and transaction.
                using (var scope = ConnectionScope.Get())
                {
                    // A positive id means the row came from the database. Any other id, such as
                    // the default on a row made by GetNotification, leads to an insert.
                    if (model.iHdSectionPersonId > 0)
                    {
                        // Only the ten flags change, and the row is found by its id alone, so its
                        // section and person stay as they are stored.
                        scope.Connection.Execute(@"
                            UPDATE tHdSectionPerson SET
                                bHdSectionPersonNotifySolverOnHdTicketCreated = @bHdSectionPersonNotifySolverOnHdTicketCreated,
                                bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = @bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged,
                                bHdSectionPersonNotifySolverOnHdTicketOpen = @bHdSectionPersonNotifySolverOnHdTicketOpen,
                                bHdSectionPersonNotifySolverOnHdTicketPassed = @bHdSectionPersonNotifySolverOnHdTicketPassed,
                                bHdSectionPersonNotifySolverOnNewMessageReceived = @bHdSectionPersonNotifySolverOnNewMessageReceived,
                                bHdSectionPersonNotifyUserOnHdTicketCreated = @bHdSectionPersonNotifyUserOnHdTicketCreated,
                                bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged = @bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged,
                                bHdSectionPersonNotifyUserOnHdTicketResolved = @bHdSectionPersonNotifyUserOnHdTicketResolved,
                                bHdSectionPersonNotifyUserOnHdTicketSolverOpen = @bHdSectionPersonNotifyUserOnHdTicketSolverOpen,
                                bNotifySolverOnHdTicketReturnedToOperators = @bNotifySolverOnHdTicketReturnedToOperators
                            WHERE iHdSectionPersonId = @id", parameters, scope.Transaction);
                    }
                    else
                    {
                        // Section and person are set only here. The generated id is not read back
                        // into model.iHdSectionPersonId.
                        scope.Connection.Execute(@"
                            INSERT tHdSectionPerson (liHdSectionPersonHdSectionId, liHdSectionPersonPersonId,
                                bHdSectionPersonNotifySolverOnHdTicketCreated, bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged,
                                bHdSectionPersonNotifySolverOnHdTicketOpen, bHdSectionPersonNotifySolverOnHdTicketPassed,
                                bHdSectionPersonNotifySolverOnNewMessageReceived, bHdSectionPersonNotifyUserOnHdTicketCreated,
                                bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged, bHdSectionPersonNotifyUserOnHdTicketResolved,
                                bHdSectionPersonNotifyUserOnHdTicketSolverOpen, bNotifySolverOnHdTicketReturnedToOperators)
                            VALUES (@sectionId, @personId,
                                @bHdSectionPersonNotifySolverOnHdTicketCreated, @bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged,
                                @bHdSectionPersonNotifySolverOnHdTicketOpen, @bHdSectionPersonNotifySolverOnHdTicketPassed,
                                @bHdSectionPersonNotifySolverOnNewMessageReceived, @bHdSectionPersonNotifyUserOnHdTicketCreated,
                                @bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged, @bHdSectionPersonNotifyUserOnHdTicketResolved,
                                @bHdSectionPersonNotifyUserOnHdTicketSolverOpen, @bNotifySolverOnHdTicketReturnedToOperators)", parameters, scope.Transaction);
                    }
                }
            }
        }
    }
}
