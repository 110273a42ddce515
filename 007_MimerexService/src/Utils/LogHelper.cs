using System.Collections;
using System.Text;
using Microsoft.Data.SqlClient;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Utils
{
    /// <summary>
    /// Adds to exceptions and log entries what identifies the mailbox or database they come from,
    /// never a password.
    /// </summary>
    public static class LogHelper
    {
        private const string HiddenPassword = "*****";

        /// <summary>
        /// Names how the section's mailbox is read, after its MailServerConnectionTypeId.
        /// </summary>
        public static string GetModeFromSection(tHdSection section)
        {
            return section?.MailServerConnectionTypeId switch
            {
                2 => "Microsoft 365",
                3 => "Exchange Online",
                4 => "IMAP",
                5 => "Exchange",
                null => string.Empty,
                var id => id.ToString(),
            };
        }

        /// <summary>
        /// Puts the section's id, name, mailbox and server into the exception's Data.
        /// </summary>
        public static void FetchSectionInfoIntoException(tHdSection section, Exception ex)
        {
            if (section == null || ex == null)
                return;

            ex.Data["SectionId"] = section.iHdSectionId;
            ex.Data["Section"] = section.sHdSection;
            ex.Data["Mailbox"] = section.sHdSectionMailboxLogin;
            ex.Data["Server"] = section.MailServerConnectionTypeId == 4 ? section.sHdSectionImapServer : section.EwsServerName;
        }

        public static string HidePasswordInConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return connectionString;

            try
            {
                var builder = new SqlConnectionStringBuilder(connectionString);
                if (!string.IsNullOrEmpty(builder.Password))
                    builder.Password = HiddenPassword;
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                // Not a connection string that can be read, so none of it is shown.
                return HiddenPassword;
            }
        }

        /// <summary>
        /// Appends the object to the builder; the items of a collection are appended one by one,
        /// separated by "; ".
        /// </summary>
        public static void ExpandObject(StringBuilder builder, object obj)
        {
            if (obj == null)
                return;

            if (obj is IEnumerable items and not string)
            {
                foreach (var item in items)
                {
                    if (builder.Length > 0)
                        builder.Append("; ");
                    builder.Append(item);
                }
                return;
            }

            builder.Append(obj);
        }
    }
}
