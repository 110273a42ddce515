/*
 * Works out why a ticket's SLA deadline may change and returns the reason as localized text.
 * GetSlaPausingStates reads the localized names of the ticket type's SLA-pausing states for one
 * locale. A caller can then pass that list to GetDeadlineCanVaryReason, which uses it together
 * with two flags read for the ticket. SlaPausingState carries each state's name and behavior id.
 */
using Mimerex.Hd.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace Mimerex.Hd;

    public class Deadline
    {
        /// <summary>
        ///Calculates the reason for deadline variation and 
        /// returns string identifying this reason in localized form.
        /// Returns an empty string when there is no known deadline changing reason.
        /// </summary>
        public static string GetDeadlineCanVaryReason(int ticketId, IEnumerable<SlaPausingState> slaPausingStates,
            SqlConnection connection, SqlTransaction trans)
        {
            // ProcessSlaPause is 1 only when the ticket's type has a state with PauseSla=1 and one
            // more condition holds. Either the deadline still equals OriginalDeadline, or there is
            // no first-reaction act while the SLA defines reaction hours. All joins are inner, so
            // a ticket lacking a section, type, SLA or vHdTicket row returns no row.
            string query = @"select 
                tSla.[Pause] SlaPause,
                case when exists(select 1 from TicketState where PauseSla=1 and TicketTypeId=tt.id) 
                            and (dHdTicketDeadline = OriginalDeadline or (FirstReactionActId is null and tSla.nSlaReactionHours is not null)) then 1 
                    else 0 end as ProcessSlaPause
                from tHdTicket t 
                join tHdSection s on t.liHdTicketHdSectionId = s.iHdSectionId
                join TicketType tt on s.TicketTypeId = tt.id
                join tSla on t.liHdTicketSlaId=iSlaId
                join vHdTicket vt on vt.liHdTicketId=t.iHdTicketId
                where t.iHdTicketId=@ticketId";

            bool slaPaused = false, slaProcessIsPaused = false;
            string reason = "";

            // A null list is treated as empty, so the Select and Union below still work.
            slaPausingStates = slaPausingStates ?? new List<SlaPausingState>();

            using (SqlCommand command = new SqlCommand(query, connection, trans))
            {
                command.Parameters.AddWithValue("@ticketId", ticketId);

                using (var reader = command.ExecuteReader())
                {
                    // When no row comes back, both flags stay false and the method returns an
                    // empty string.
                    if (reader.Read())
                    {
                        slaPaused = (reader["SlaPause"] as bool?).GetValueOrDefault();
                        // The CASE expression yields an integer, which is why it is read as int?
                        // and not bool?.
                        slaProcessIsPaused = (reader["ProcessSlaPause"] as int?).GetValueOrDefault() == 1;
                    }
                }
            }

            if (slaPaused || slaProcessIsPaused)
            {
                List<string> reasons = new List<string>();
                if (slaPaused)
                {
                    reasons.Add(Localization.WaitingForRequester);
                }

                if (slaProcessIsPaused)
                {
                    // Union drops duplicates across both lists. For example, a requester text "X"
                    // with states ["Hold", "Hold", "X"] gives "X, Hold".
                    reasons = reasons.Union(slaPausingStates.Select(s => s.LocalizedStateName)).ToList();
                }

                reason = String.Join(", ", reasons);
            }

            return reason;
        }


        public static IEnumerable<SlaPausingState> GetSlaPausingStates(int ticketId, int localeId,
            SqlConnection connection, SqlTransaction trans)
        {
            // Only states of the ticket's own type are returned, and only those with PauseSla=1,
            // not removed, and localized for localeId. An unknown ticket or a type with no such
            // states gives an empty list.
            const string SQL = @"select sl.LocalizedState as state, sl.TicketStateBehaviorId as behaviorId from tHdTicket t 
            join tHdSection s on t.liHdTicketHdSectionId = s.iHdSectionId
            join TicketType tt on s.TicketTypeId = tt.id
            join TicketState ts on ts.TicketTypeId = tt.id
            join vTicketStateLoc sl on sl.id = ts.id
            where ts.PauseSla = 1 and t.iHdTicketId = @ticketId and TicketStateLocaleId = @localeId and ts.Removed is null
            ";

            List<SlaPausingState> states = new List<SlaPausingState>();

            using (SqlCommand command = new SqlCommand(SQL, connection, trans))
            {
                command.Parameters.AddWithValue("@ticketId", ticketId);
                command.Parameters.AddWithValue("@localeId", localeId);

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        states.Add(new SlaPausingState()
                        {
                            LocalizedStateName = reader["state"].ToString(),
                            TicketStateBehaviorId = (int)reader["behaviorId"]
                        });
                    }
                }
            }
            return states;
        }
}

/// <summary>
/// A plain holder filled by GetSlaPausingStates. GetDeadlineCanVaryReason reads only
/// LocalizedStateName from it.
/// </summary>
public class SlaPausingState
    {
        public string LocalizedStateName { get; set; }
        public int TicketStateBehaviorId { get; set; }
    }
