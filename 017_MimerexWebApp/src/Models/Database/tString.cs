/*
 * Maps dbo.tString and offers static helpers that read and update its text and read localized text
 * from StringLoc. Each helper opens its own ConnectionScope and passes scope.Transaction to every
 * query, so the SQL runs in whatever transaction that scope carries.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Linq;

namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.tString")]
    public class tString
    {
        [ExplicitKey]
        public virtual int iStringId { get; set; }
        public virtual string mString {  get; set; }

        /// <summary>
        /// Returns null when no row has this id, and also when the stored mString is null, so
        /// callers cannot tell the two apart.
        /// </summary>
        public static string GetString(int iStringId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                string data = scope.Connection.Query<string>(
                    "SELECT mString FROM tString WHERE iStringId = @iStringId", 
                    new { iStringId }, 
                    scope.Transaction).FirstOrDefault();

                return data;
            }
        }

        /// <summary>
        /// Silently changes nothing when no row has this id, since neither update checks an
        /// affected-row count.
        /// </summary>
        public static void SetString(int iStringId, string mString)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Query<int>(
                    "UPDATE tString SET mString = @mString WHERE iStringId = @iStringId", 
                    new { mString, iStringId }, 
                    scope.Transaction); 
                // Runs after the text update in the same scope, setting NeedsUpdate on
                // tLocalization rows for this record's mString.
                scope.Connection.Query<int>(
                    "UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'tString' AND sAttribute = 'mString' and iRecordId= @iStringId)",
                    new { iStringId },
                    scope.Transaction);
            }
        }

        /// <summary>
        /// A null localeId falls back to tLocale.GetDefaultDbLocaleId(); a missing StringLoc row
        /// yields null, with no fallback to tString.mString.
        /// </summary>
        public static string GetStringLoc(int iStringId, int? localeId)
        {
            localeId = localeId ?? tLocale.GetDefaultDbLocaleId();
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                string data = scope.Connection.Query<string>(
                    "SELECT String FROM StringLoc WHERE StringId = @iStringId AND LocaleId = @localeId",
                    new { iStringId, localeId },
                    scope.Transaction).FirstOrDefault();

                return data;
            }
        }
    }
}
