/*
 * Database helpers for help-desk tickets that run every query on the connection and transaction
 * the caller passes in. Language lookups use a fixed fallback order: the person's or section's own
 * setting first, then global properties or the database locale. ChangeLanguage switches the
 * current thread's UI culture and hands back the culture it replaced, and GetSharedStringByTicket
 * uses that to read a resource string under the ticket's language and then switch back. Approver
 * signatures come from the stored email signatures, or are built from the person's name when none
 * matches.
 */
using Mimerex.Global;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Globalization;
using Mimerex.Hd.Resources;

namespace Mimerex.Hd;

public class Db : Mimerex.Global.Db
    {
        public static string GetDefaultEmailSignature(SqlConnection Con, SqlTransaction Trans, int nPersonId, int nHdTicketId)
        {
            string emailSignature = "";

            // The most specific signature wins. Sorting liEmailSignaturePersonId descending puts
            // rows bound to a person ahead of rows whose person is NULL, and HdSectionId
            // descending does the same for section-bound rows over rows with no section. The
            // ticket is LEFT JOINed only to find its section. For an unknown ticket id its columns
            // are NULL, so only rows with a NULL HdSectionId pass the filter.
            using var cmd = new SqlCommand($@"
                	SELECT TOP 1 ES.mEmailSignatureText
                    FROM EmailSignatureHdSection ESS
	                    LEFT JOIN tEmailSignature ES  on ES.iEmailSignatureId=ESS.EmailSignatureId
	                    LEFT JOIN tHdTicket T ON T.iHdTicketId = @iHdTicketId
                    WHERE (ES.liEmailSignaturePersonId=@iPersonId OR liEmailSignaturePersonId IS NULL) 
	                    AND (T.liHdTicketHdSectionId = ESS.HdSectionId OR ESS.HdSectionId IS NULL)
                    ORDER BY liEmailSignaturePersonId DESC, ESS.HdSectionId DESC
                ", Con, Trans);
            cmd.Parameters.Add("@iPersonId", SqlDbType.Int).Value = nPersonId;
            cmd.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = nHdTicketId;
            using var drEmailSignature = cmd.ExecuteReader();
            // With no matching row the result stays empty. A NULL signature text also becomes an
            // empty string through DBNull.ToString().
            if (drEmailSignature.Read())
                emailSignature = drEmailSignature["mEmailSignatureText"].ToString();

            return emailSignature;
        }

        /// <summary>
        /// Gets signature generated from person (instead of predefined tEmailSignature)
        /// </summary>
        public static string GetGeneratedSignature(SqlConnection Con, SqlTransaction Trans, int personId, bool htmlVersion = false)
        {
            // The prefix separates the name from the text before it: "<br>" for HTML and a newline
            // for plain text. For example, a person named "Ann Lee" gives "\nAnn Lee" by default.
            return (htmlVersion ? "<br>" : "\n") + Global.Person.GetName(Con, Trans, personId);
        }

        /// <summary>
        /// Gets email signature text for specific ticket.
        /// First looks for one specifically defined for the Person and only after that a general one.
        /// If nothing is defined, name and last name of person is returned.
        /// </summary>
        public static string GetApproverSignatureText(SqlConnection Con, SqlTransaction Trans, int personId, int ticketId)
        {
            // The fallback runs only for a null or empty stored signature. The generated signature
            // always uses the plain-text newline form, because htmlVersion is left at its default.
            string sig = GetDefaultEmailSignature(Con, Trans, personId, ticketId);
            if (string.IsNullOrEmpty(sig))
            {
                // generate signature from name:
                sig = GetGeneratedSignature(Con, Trans, personId);
            }

            return sig;
        }

        // Returns Db locale id (must be executed in open transaction)
        public static int GetDBLocaleId(SqlConnection Con, SqlTransaction Trans)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT iDbLocaleId from tDb"))
            {
                cmd.Connection = Con;
                cmd.Transaction = Trans;
                // The cast fails if tDb has no row or the locale value is NULL.
                return (int)cmd.ExecuteScalar();
            }
        }
        /// <summary>
        /// Loads section localization by ticket id and changes current working thread culture info
        /// </summary>
        /// <param name="prevCultureInfo">previous thread culture info</param>
        public static CultureInfo ChangeLanguage(SqlConnection connection, SqlTransaction transaction, int recordId, out System.Globalization.CultureInfo prevCultureInfo, bool ticket = true)
        {
            // The current culture is captured before any change, so the caller can restore it.
            prevCultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
            string sql;
            if (ticket)
            {
                // The UNION offers two candidates. Order 0 is the ticket's section default
                // language, used only when it is set and is one of the five listed LCIDs. Order 1
                // is the database locale. TOP 1 by Order picks the section language when it
                // qualifies; for example, a section set to an LCID outside the list falls back to
                // iDbLocaleId.
                sql = @"
SELECT TOP 1 T.LanguageId 
FROM 
(
	SELECT 0 AS [Order], S.DefaultLanguageId AS LanguageId
	FROM tHdSection S
		INNER JOIN tHdTicket T ON T.liHdTicketHdSectionId = S.iHdSectionId
	WHERE T.iHdTicketId = @RecordId AND S.DefaultLanguageId IS NOT NULL AND S.DefaultLanguageId IN (1029, 1031, 1033, 1045, 1051)
	UNION 
	SELECT 1, iDbLocaleId FROM tDb
) T
ORDER BY T.[Order]";
            }
            else   
            {
                // The same fallback applies here, but recordId is taken as a section id, not a
                // ticket id.
                sql = @"
SELECT TOP 1 T.LanguageId 
FROM 
(
	SELECT 0 AS [Order], S.DefaultLanguageId AS LanguageId
	FROM tHdSection S
	WHERE S.iHdSectionId = @RecordId AND S.DefaultLanguageId IS NOT NULL AND S.DefaultLanguageId IN (1029, 1031, 1033, 1045, 1051)
	UNION 
	SELECT 1, iDbLocaleId FROM tDb
) T
ORDER BY T.[Order]";
            }
            using (SqlCommand cmdGetAppLocale = new SqlCommand(sql, connection, transaction))
            {
                cmdGetAppLocale.Parameters.AddWithValue("@RecordId", recordId);
                int appLocale = (int)cmdGetAppLocale.ExecuteScalar();
                CultureInfo newCultureInfo = CultureInfo.GetCultureInfo(appLocale);
                // Only CurrentUICulture is changed, not CurrentCulture. The new value stays on the
                // thread until the caller restores it.
                System.Threading.Thread.CurrentThread.CurrentUICulture = newCultureInfo;
                
            }
            return System.Threading.Thread.CurrentThread.CurrentUICulture;
        }
        public enum SharedResourceString { emptySubject, emptyTicketName};

        public static string GetSharedResourceString(SharedResourceString sharedResource)
        {
            // Values not handled by the switch return an empty string.
            switch (sharedResource)
            {
                case SharedResourceString.emptySubject:
                    return Localization.ReplacementOfEmptySubject;
                case SharedResourceString.emptyTicketName:
                    return Localization.ReplacementOfEmptyTicketName;
                default:
                    return string.Empty;
            }
        }
        public static string GetSharedStringByTicket(SqlConnection connection, SqlTransaction transaction, int ticketId, SharedResourceString sharedResource)
        {
            // The out variable receives the culture that was in place before the switch. Assigning
            // it back after the resource read leaves the thread's UI culture as it was when this
            // method was called.
            Db.ChangeLanguage(connection, transaction, ticketId, out System.Globalization.CultureInfo ticketCulture, true);
            string resource = GetSharedResourceString(sharedResource);
            System.Threading.Thread.CurrentThread.CurrentUICulture = ticketCulture;
            return resource;
        }
        public static string GetSectionEmail(int ticketId, SqlConnection connection, SqlTransaction transaction)
        {
            using (var command = new SqlCommand(@"
                SELECT sHdSectionEmail 
                        FROM tHdTicket
	                        INNER JOIN tHdSection ON iHdSectionId = liHdTicketHdSectionId 
                        WHERE iHdTicketId=@ticketId", connection, transaction))
            {
                command.Parameters.AddWithValue("@ticketId", ticketId);
                // If no ticket matches, ExecuteScalar yields null and so does this method.
                // BuildApprovalMailtoLink passes that result on as the mail recipient.
                return (string)command.ExecuteScalar();
            }
        }

        public static CultureInfo GetPersonLanguageOrDefault(SqlConnection connection, SqlTransaction transaction, int personId)
        {
            // The fallback order is the person's own locale, then the DefaultLanguageId property,
            // then the database locale. For example, a person with no locale and the property set
            // to 1033 gets 1033.
            using (var command = new SqlCommand(@"
                SELECT TOP 1 T.LanguageId 
                FROM 
                (
	                SELECT 0 AS [Order], P.iPersonLocaleId AS LanguageId
	                FROM tPerson P
	                WHERE P.iPersonId = @personId AND P.iPersonLocaleId IS NOT NULL
	                UNION
                    SELECT 1, iPropertyValue FROM tProperty WHERE sProperty = 'DefaultLanguageId'
                    UNION
	                SELECT 2, iDbLocaleId FROM tDb
                ) T
                ORDER BY T.[Order]", connection, transaction))
            {
                command.Parameters.AddWithValue("@personId", personId);
                // CultureInfo.GetCultureInfo throws for an LCID it does not recognise.
                return CultureInfo.GetCultureInfo((int)command.ExecuteScalar());
            }
        }

        public static string GetStandardSenderAddress(SqlConnection connection)
        {
            // This command is given no transaction and reads the StandardSenderAddress property
            // row.
            using (var SqlCmd = new SqlCommand("SELECT sPropertyValue FROM tProperty WHERE sProperty=N'Mimerex.StandardSenderAddress'", connection))
                return SqlCmd.ExecuteScalar().ToString();
        }

    }
