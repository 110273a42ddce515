/*
 * Reads help-desk ticket data through SqlCommand queries that run on a caller-supplied
 * SqlConnection and optional SqlTransaction, and turns UTC times into a person's local zone. Most
 * HdTicket helpers run one query keyed by ticket id and unbox the scalar result directly.
 * FindTicket is the exception: it pulls a ticket number out of free text using prefix/suffix
 * patterns kept in a shared cache, checks that the ticket is not removed, and otherwise falls back
 * to alternative message tags. EnterApprovalDuringChangeState reads the target state's approval
 * settings and hands off to the approval API. UTCDatetime takes the zone from the person row or a
 * default property.
 */
using System;
using Mimerex.API;
using Microsoft.Data.SqlClient;
using System.Data;
using Mimerex.Global;
using System.Collections.Generic;

namespace Mimerex.Hd
{
	/// <summary>
	/// HdTicket menedzsment
	/// </summary>
	public class HdTicket
	{
		/// <summary>
		/// Has no initializer, so its value is 0. FindTicket uses it as the "not found" sentinel,
		/// which is why GetIdFromText's prefix branch rejects a parsed 0.
		/// </summary>
		public static readonly int TICKET_NOT_EXIST;

		/// <summary>
		/// Visszaadja azt az állapotot, amelybe a ticket a megoldóhoz rendelés után kerül
		/// Ha nincs ilyen állapot, az értéke 0 lesz
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="hdTicketId"></param>
		/// <returns></returns>
		public static int GetTicketStateAfterAssignToSolver(SqlConnection connection, SqlTransaction transaction, int hdTicketId)
		{
			// Stays 0 when no row matches, for example when every non-removed state with behavior
			// id 2 is the ticket's current state.
			int result = 0;
			using (SqlCommand cmdTiketState = new SqlCommand(
				@"select top 1 TS.id
                                    from tHdTicket HDT
                                    inner join tHdSection HDS on HDS.iHdSectionId = HDT.liHdTicketHdSectionId
                                    inner join TicketState TS on TS.TicketTypeId = HDS.TicketTypeId
                                    where HDT.iHdTicketId = @TicketId and TS.TicketStateBehaviorId = 2 and TS.id != HDT.TicketStateId and TS.Removed IS NULL",
				connection, transaction))
			{
				cmdTiketState.Parameters.AddWithValue("@TicketId", hdTicketId);
				var nResult = cmdTiketState.ExecuteScalar();
				if (nResult != null)
				{
					// ExecuteScalar returns null only when there is no row, so the cast runs only
					// on a real state id.
					result = (int)nResult;
				}
			}
			return result;
		}

		/// <summary>
		/// Ha a beléívelt státhoz tartozik schemaid, akkor elindítjuk a jóváhagyást
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="hdTicketId"></param>
		/// <param name="newStateId"></param>
		public static int EnterApprovalDuringChangeState(SqlConnection connection, SqlTransaction transaction, int hdTicketId, int newStateId)
		{
			bool startApproval = false;
			int approvalSchemaId = 0;
			int approvalPersonId = 0;
			double? approvalExpirationHours = null;

			// The state is left-joined and filtered by TS.Removed IS NULL. A newStateId that does
			// not exist for the section's ticket type still yields a row with null TS columns,
			// which comes back as StartApproval = 0, so the method returns 0.
			using (SqlCommand cmd = new SqlCommand(
			@"select 
	                cast(case when isnull(TS.IsApprovalState,0) = 1 and isnull(TS.ApprovalAutoStart,0) = 1 then 1 else 0 end as bit) StartApproval, 
	                isnull(TS.ApprovalSchemaId,0) ApprovalSchemaId, 
	                isnull(TS.ApprovalPersonId,0) ApprovalPersonId, 
	                isnull(TS.ApprovalExpirationHours,0) ApprovalExpirationHours 
                from tHdTicket HDT 
                join tHdSection HDS on HDS.iHdSectionId = HDT.liHdTicketHdSectionId 
                left join TicketState TS on TS.TicketTypeId = HDS.TicketTypeId and TS.id = @newStateId 
                where HDT.iHdTicketId = @iHdTicketId and TS.Removed IS NULL"
				, connection, transaction))
			{
				cmd.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = hdTicketId;
				cmd.Parameters.Add("@newStateId", SqlDbType.NVarChar, 30).Value = newStateId;

				using (IDataReader r = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
				{
					// If several rows come back, the values of the last row win.
					while (r.Read())
					{
						// The "as" casts fall back to false/0/null when a column has a different
						// CLR type, so a type mismatch silently disables the approval instead of
						// throwing.
						startApproval = ((r["StartApproval"] as bool?) ?? false);
						approvalSchemaId = ((r["ApprovalSchemaId"] as int?) ?? 0);
						approvalPersonId = (r["ApprovalPersonId"] as int?) ?? 0;
						approvalExpirationHours = r["ApprovalExpirationHours"] as double?;
					}
				}
			}
			// Approval starts only when the state is both an approval state and set to auto-start.
			// A schema id takes precedence over a person id, and if neither is positive nothing
			// starts and 0 is returned.
			if (startApproval)
			{
				if (approvalSchemaId > 0)
				{
					return API.SD.Approval.EnterBySchema(hdTicketId, approvalSchemaId, null, null, DateTime.Now.ToUniversalTime(), null);
				}
				if (approvalPersonId > 0)
				{
					return API.SD.Approval.EnterByPerson(hdTicketId, approvalPersonId, approvalExpirationHours ?? 0, null, null, DateTime.Now.ToUniversalTime());
				}
			}

			return 0;
		}

		/// <summary>
		/// Ticket létezik vagy sem?
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="ticketID"></param>
		/// <returns></returns>
		public static bool IsExistingTicket(SqlConnection connection, int ticketID)
		{
			// Delegates with a null transaction, so the command runs outside any transaction.
			return IsExistingTicket(connection, null, ticketID);
		}

		/// <summary>
		/// Ticket létezik vagy sem
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="ticketID"></param>
		/// <returns></returns>
		public static bool IsExistingTicket(SqlConnection connection, SqlTransaction trans, int ticketID)
		{
			// Non-positive ids are rejected without a database round trip.
			if (ticketID <= 0)
			{
				return false;
			}
			using (SqlCommand cmd = new SqlCommand(
			@"SELECT COUNT(*) FROM tHdTicket WHERE iHdTicketId = @TicketId"
			, connection, trans))
			{
				cmd.Parameters.AddWithValue("@TicketId", ticketID);
				int count = (int)cmd.ExecuteScalar();
				// Only exactly one matching row counts as existing. A count of 0, or any other
				// count, returns false.
				if (count == 1)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Ticket azonosítóját adja vissza
		/// </summary>
		/// <param name="ticketTag"></param>
		/// <param name="connection"></param>
		/// <param name="trans"></param>
		/// <returns></returns>
		public static int FindTicket(string ticketTag, SqlConnection connection, SqlTransaction trans)
		{
			// Stays at the sentinel if no cached tag recognizes the text.
			int ticketId = TICKET_NOT_EXIST;

			// Tags are tried in cache order, and the first one that yields an id stops the search,
			// so overlapping patterns resolve by that order.
			foreach (HdTicketMessageTag tag in TicketTagCache.GetCache(connection, trans))
			{
				ticketId = tag.GetIdFromText(ticketTag) ?? TICKET_NOT_EXIST;
				if (ticketId != TICKET_NOT_EXIST)
				{
					break;
				}
			}

			if (ticketId != TICKET_NOT_EXIST)
			{
				using (SqlCommand cmd = new SqlCommand(
				@"SELECT COUNT(*) AS Cnt FROM tHdTicket WHERE iHdTicketId=@iHdTicketId and dHdTicketRemoved is null", connection, trans))
				{
					cmd.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = ticketId;
					// The id parsed from the text is kept only if that ticket exists and has no
					// removal date. Otherwise the alternative tags decide.
					if ((int)cmd.ExecuteScalar() <= 0)
					{
						// LIKE narrows candidates to alternative tags containing the id's digits.
						// The loop below then requires that the original text contains the whole
						// stored tag.
						using (SqlCommand cmdSearch = new SqlCommand(
						@"
							SELECT liHdTicketAltMessageTagHdTicketId AS TicketId, 
							  sHdTicketAltMessageTag AS TicketTag
							FROM tHdTicketAltMessageTag
							WHERE sHdTicketAltMessageTag LIKE '%' + CAST(@TicketId AS NVARCHAR) + '%'"
						, connection, trans))
						{
							cmdSearch.Parameters.AddWithValue("@TicketId", ticketId);
							using (IDataReader readerTicket = cmdSearch.ExecuteReader(CommandBehavior.SingleResult))
							{
								// Reset before reading, so if no alternative tag matches, the
								// method returns 0 rather than the removed ticket's id. When
								// several tags match, the last row read wins.
								ticketId = TICKET_NOT_EXIST;
								while (readerTicket.Read())
								{
									if (ticketTag.Contains((string)readerTicket["TicketTag"]))
									{
										ticketId = (int)readerTicket["TicketId"];
									}
								}
							}
						}
					}
				}
			}

			return ticketId;
		}

		/// <summary>
		/// Visszaadja a request álapotát
		/// </summary>
		/// <param name="conn">Adatbázis kapcsolat</param>
		/// <param name="trans">Tranzakció, ha nincs akkor null</param>
		/// <param name="ticketId">kérdés ami érdekel</param>
		/// <returns>A ticket aktuális állapotának azonosítója, ha nincs akkor null</returns>
		public static int? GetCurrentStateId(SqlConnection conn, SqlTransaction trans, int ticketId)
		{
			using (SqlCommand cmd = new SqlCommand("select TicketStateId from tHdTicket where iHdTicketId = @ticketId", conn, trans))
			{
				cmd.Parameters.Add("@ticketId", SqlDbType.Int).Value = ticketId;
				// "as int?" gives null both when the ticket row is missing and when TicketStateId
				// is NULL.
				return cmd.ExecuteScalar() as int?;
			}
		}

		/// <summary>
		/// Megadja a Ticet tartozó hdSection-t
		/// </summary>
		/// <param name="ticketId"></param>
		/// <param name="con"></param>
		/// <param name="trans"></param>
		/// <returns></returns>
		public static int GetTicketSection(int ticketId, SqlConnection con, SqlTransaction trans)
		{
			int result = 0;

			using (SqlCommand cmd = new SqlCommand(
			@"SELECT liHdTicketHdSectionId FROM tHdTicket WHERE iHdTicketId=@iHdTicketId"
			, con, trans))
			{
				cmd.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = ticketId;
				// The unboxing cast throws when no ticket row exists, because ExecuteScalar then
				// returns null.
				result = (int)cmd.ExecuteScalar();
			}

			return result;
		}

		/// <summary>
		/// Megadja a Ticet Requestorát
		/// </summary>
		/// <param name="ticketId"></param>
		/// <param name="con"></param>
		/// <param name="trans"></param>
		/// <returns></returns>
		public static string GetRequesterName(int ticketId, SqlConnection con, SqlTransaction trans)
		{
			using (SqlCommand cmd = new SqlCommand(
			@"SELECT sHdTicketUser FROM tHdTicket WHERE iHdTicketId=@iHdTicketId"
			, con, trans))
			{
				cmd.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = ticketId;
				// A missing row gives null, while a NULL column value comes back as DBNull and
				// makes the string cast throw.
				return (string)cmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// Megadja a Ticet nevét
		/// </summary>
		/// <param name="ticketId"></param>
		/// <param name="con"></param>
		/// <param name="trans"></param>
		/// <returns></returns>
		public static string GetTicketName(int ticketId, SqlConnection con, SqlTransaction trans)
		{
			using (SqlCommand cmd = new SqlCommand("SELECT sHdTicket FROM tHdTicket WHERE iHdTicketId=@iHdTicketId", con, trans))
			{
				cmd.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = ticketId;
				return (string)cmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// Megadja a Ticet Taget
		/// </summary>
		/// <param name="ticketId"></param>
		/// <param name="con"></param>
		/// <param name="trans"></param>
		/// <returns></returns>
		public static string GetTicketTag(int ticketId, SqlConnection con, SqlTransaction trans)
		{
			using (SqlCommand cmd = new SqlCommand("SELECT sHdTicketMessageTag FROM tHdTicket WHERE iHdTicketId=@iHdTicketId"
			, con, trans))
			{
				cmd.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = ticketId;
				return (string)cmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// Megadja a jóváhagyási tételhez tartozó, jóváhagyónak szóló üzenet akciójának azonosítóját
		/// </summary>
		/// <param name="approvalItemId"></param>
		/// <param name="con"></param>
		/// <param name="trans"></param>
		/// <returns></returns>
		public static int GetMessageForApproverActId(int approvalItemId, SqlConnection con, SqlTransaction trans)
		{
			using (SqlCommand cmd = new SqlCommand("SELECT MessageForApproverActId FROM tHdTicketApprovalItem WHERE iHdTicketApprovalItemId=@iHdTicketApprovalItemId"
			, con, trans))
			{
				cmd.Parameters.Add("@iHdTicketApprovalItemId", SqlDbType.Int).Value = approvalItemId;
				// Throws if the approval item does not exist or its action id is NULL, since
				// neither can be unboxed to int.
				return (int)cmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// message tag cache
		/// </summary>
		private static class TicketTagCache
		{
			/// <summary>
			/// The list is stored under the key "HdTicketMessageTag", and 10 is passed through to
			/// CacheUtil. When the factory runs, it uses the connection and transaction of
			/// whichever call triggered it.
			/// </summary>
			public static List<HdTicketMessageTag> GetCache(SqlConnection con, SqlTransaction trans)
			{
				return API.Utils.CacheUtil.GetOrCreateCachedItem("HdTicketMessageTag", () =>
				{
					return RegenerateMessageTagCache(con, trans);
				}, 10);
			}

			/// <summary>
			/// Message tag cashet visszaadja
			/// </summary>
			/// <param name="con"></param>
			/// <param name="trans"></param>
			/// <returns></returns>
			private static List<HdTicketMessageTag> RegenerateMessageTagCache(SqlConnection con, SqlTransaction trans)
			{
				List<HdTicketMessageTag> cache = new List<HdTicketMessageTag>();

				using (SqlCommand cmd = new SqlCommand(
					@"
				    SELECT Prefix, Suffix
                    FROM HdSectionMessageTag",
					con, trans))
				{
					using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleResult))
					{
						while (reader.Read())
						{
							// Both columns go through StringLib.DBNullToEmptyString. GetIdFromText
							// compares the prefix with "" to choose its matching mode.
							HdTicketMessageTag tag = new HdTicketMessageTag(
								StringLib.DBNullToEmptyString(reader["Prefix"]),
								StringLib.DBNullToEmptyString(reader["Suffix"]));
							cache.Add(tag);
						}
					}
				}

				return cache;
			}
		}

		public class HdTicketMessageTag
		{
			private string _prefix;
			private string _suffix;

			public string Prefix
			{
				get { return _prefix; }
				set { _prefix = value; }
			}

			public string Suffix
			{
				get { return _suffix; }
				set { _suffix = value; }
			}

			public HdTicketMessageTag()
			{
			}

			public HdTicketMessageTag(string prefix, string suffix)
			{
				this._prefix = prefix;
				this._suffix = suffix;
			}

			/// <summary>
			/// tSRticket id-t visszaadja adott szövegből
			/// </summary>
			/// <param name="text"></param>
			/// <returns></returns>
			public int? GetIdFromText(string text)
			{
				// Prefix mode: every occurrence of the prefix is tried in turn. Example with
				// prefix "T-" and suffix "/" on "T-x T-42/": the first hit at 0 has no digits, so
				// the index moves to 1. The next hit at 4 reads "42", text[8] is "/", and the
				// method returns 42.
				if (this._prefix != "")
				{
					int index = 0;
					while ((index = text.IndexOf(this._prefix, index)) >= 0)
					{
						var start = index + this._prefix.Length;
						var end = start;

						while (end < text.Length && Char.IsDigit(text[end]))
						{
							end++;
						}

						int num;
						// Needs at least one digit, a value that fits in int, a non-zero value,
						// and the suffix right after the digits. An empty suffix always passes the
						// StartsWith test.
						if (end != start && int.TryParse(text.Substring(start, end - start), out num) && num != 0 &&
							text.Substring(end).StartsWith(this._suffix))
						{
							return num;
						}
						// Advances only one character past the start of the hit, so occurrences
						// that overlap the current prefix are still examined.
						index++;
					}

					return null;
				}

				// nincs prefix, csak suffix - ez esetben a válaszlevelekben a TicketTag a suffix előtti számjegysorozatból jön létre
				// tehát MINDENKÉPPEN megkeressük egy ilyen számot, amely mögött szerepel a suffix
				for (var i = 0; i < text.Length; i++)
				{
					var start = i;
					var end = i;
					while (end < text.Length && char.IsDigit(text[end]))
					{
						end++;
					}

					if (end != start)
					{
						// találtunk valamilyen számot, de megnézzük hogy van-e utána TicketTag
						if (end + this._suffix.Length > text.Length)
						{
							// nem férne bele még a TicketTag sem ...
							return null;
						}

						if (text.Substring(end, this._suffix.Length) == this._suffix)
						{
							int num;
							if (int.TryParse(text.Substring(start, end - start), out num))
							{
								return num;
							}
						}
					}
				}

				return null;
			}
		}

		public enum ActMarkId
		{
			RequestSpecification = 1,
			RequestSolution
		};
	}

	/// <summary>
	/// UTC kezeléshez
	/// </summary>
	public static class UTCDatetime
    {
        /// <summary>
        /// Returns null only when the resolved zone id is unknown to the system. Other exceptions
        /// from the lookup or the query propagate to the caller.
        /// </summary>
        public static DateTimeWithZone ConvertUtcToLocal(DateTime date, int? personId, SqlConnection connection, SqlTransaction transaction = null)
        {
            try
            {
                TimeZoneInfo timeZone = FindTimeZoneByUserId(connection, personId, transaction);
                return new DateTimeWithZone(date, timeZone);
            }
            catch (TimeZoneNotFoundException)
            {
                return null;
            }
        }

        public static TimeZoneInfo FindTimeZoneByUserId(SqlConnection connection, int? personID, SqlTransaction transaction = null)
        {
            string user_timeZone;
            // The person's TimeZone wins unless it is NULL or an empty string. In that case the
            // DefaultTimeZone value from tProperty is used.
            using (SqlCommand command = new SqlCommand(@"SELECT TimeZone = ISNULL((SELECT case when TimeZone = '' then null else TimeZone end FROM tPerson WHERE iPersonId=@id), (select sPropertyValue from tProperty where sProperty='DefaultTimeZone'))", connection, transaction))
            {
                if (personID.HasValue)
                {
                    command.Parameters.Add("id", SqlDbType.Int).Value = personID;
                }
                else
                {
                    // With no person id the parameter is NULL, so the person subquery matches no
                    // row and the default zone applies.
                    command.Parameters.Add("id", SqlDbType.Int).Value = DBNull.Value;
                }
                user_timeZone = command.ExecuteScalar().ToString();                
            }
            // The stored text must be a system time-zone id, otherwise TimeZoneNotFoundException
            // is raised, which ConvertUtcToLocal turns into null.
            return TimeZoneInfo.FindSystemTimeZoneById(user_timeZone);
        }
    }
}
