/*
 * Reads and writes the automatic content translation settings, which are stored as name/value rows
 * in the tProperty table. The statistics text can be read and overwritten, and the daily character
 * limit is read as a nullable integer. The enabled flag comes from DbProperty rather than from a
 * query. Each database call opens its own connection scope and runs inside that scope's
 * transaction.
 */
using Mimerex.Context.DB;
using Dapper;
using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.API.Common.Repository
{
    internal class TranslationsRepository : RepositoryBase, ITranslationsRepository
    {
        public TranslationsRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        #region Implementation of ITranslationsRepository

        /// <summary>
        /// Returns null when no statistics row exists.
        /// </summary>
        public string GetStatistics()
        {
            const string query = "SELECT sPropertyValue FROM tProperty WHERE sProperty = 'AutomaticContentTranslation.Statistics'";

            Log.Trace($"{nameof(GetStatistics)}");
            using (IConnectionScope scope = dbContext.GetScope())
                return scope.Connection.QueryFirstOrDefault<string>(query, transaction: scope.Transaction);
        }

        /// <summary>
        /// Returns null when the property row is missing, because QueryFirstOrDefault gives the
        /// default of int?.
        /// </summary>
        public int? GetMaximumCharsPerDay()
        {
            const string query = "SELECT sPropertyValue FROM tProperty WHERE sProperty = 'AutomaticContentTranslation.MaxCharsPerDay'";

            Log.Trace($"{nameof(GetMaximumCharsPerDay)}");
            int? result;
            using (IConnectionScope scope = dbContext.GetScope())
                result = scope.Connection.QueryFirstOrDefault<int?>(query, transaction: scope.Transaction);

            return result;
        }

        /// <summary>
        /// This only changes an existing row. If the statistics property row is missing, nothing is
        /// inserted and no error is raised, since the affected row count is ignored.
        /// </summary>
        public void UpdateStatistics(string value)
        {
			const string query = "UPDATE tProperty SET sPropertyValue = @value WHERE sProperty = 'AutomaticContentTranslation.Statistics'";

			Log.Trace($"{nameof(UpdateStatistics)}");
            using (IConnectionScope scope = dbContext.GetScope())
                scope.Connection.Execute(query, new { value }, transaction: scope.Transaction);
        }
        
        public bool IsTranslationEnabled()
        {
            Log.Trace($"{nameof(IsTranslationEnabled)}");
            return DbProperty.AutomaticContentTranslation_Enabled;
        }

        #endregion
    }
}
