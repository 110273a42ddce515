/*
 * Reads database-level facts through Dapper: the default culture, the server name, the single-row
 * tDb settings, a hash that identifies the database, SQL Server version details, and a full-text
 * query that is run but not returned. Each method opens its own scope from the context supplied to
 * the constructor and passes that scope's transaction to its command, so reads take part in
 * whatever transaction the scope carries.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Dapper;
using System.Globalization;

namespace Mimerex.API.Common.Repository
{
    /// <summary>
    /// Represents a repository class within an Mimerex API that enables data access operations for database manipulation panel.
    /// </summary>
    internal class DbRepository : RepositoryBase, IDbRepository
    {
        public DbRepository(Mimerex.Context.DB.IDbContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>
        /// Resolves the culture from an LCID, for example 1033 gives en-US. A DefaultLanguageId row
        /// in tProperty wins over tDb.iDbLocaleId because COALESCE takes the first non-null value.
        /// If more than one such property row exists, SQL Server rejects the subquery.
        /// </summary>
        public CultureInfo GetCultureInfo()
        {
            Log.Trace(nameof(GetCultureInfo));
            using var scope = this.dbContext.GetScope();
            var lcid = scope.Connection.ExecuteScalar<int>(
                @"SELECT COALESCE((SELECT iPropertyValue FROM tProperty WHERE sProperty = 'DefaultLanguageId'), iDbLocaleId) FROM tDb",
                transaction: scope.Transaction);
            return CultureInfo.GetCultureInfo(lcid);
        }

        public string GetServerName()
        {
            Log.Trace(nameof(GetServerName));
            using var scope = this.dbContext.GetScope();
            return scope.Connection.ExecuteScalar<string>("SELECT @@servername", transaction: scope.Transaction);
        }

        /// <summary>
        /// Returns the first tDb row, or null when the table is empty. Without ORDER BY the chosen
        /// row is whichever the server returns first.
        /// </summary>
        public tDb GetInfo()
        {
            Log.Trace("");
            using var scope = this.dbContext.GetScope();
            string sql = "SELECT * FROM tDb";
            tDb dbEntry = scope.Connection.QueryFirstOrDefault<tDb>(sql, transaction: scope.Transaction);
            return dbEntry;
        }

        /// <summary>
        /// The Buffered flag reads the row fully before the scope is disposed at the end of the
        /// method.
        /// </summary>
        public async Task<tDb> GetInfoAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = this.dbContext.GetScope();
            var definition = new CommandDefinition(
                commandText: "SELECT * FROM tDb", 
                transaction: scope.Transaction,
                flags: CommandFlags.Buffered, 
                cancellationToken: cancellationToken);

            return await scope.Connection.QueryFirstOrDefaultAsync<tDb>(definition);
        }

        /// <summary>
        /// The method completes only if the server accepts the CONTAINS predicate on
        /// tHdTicket.FullTextSearch; any database error propagates to the caller.
        /// </summary>
        public void TestFts()
        {
            Log.Trace("");
            using var scope = this.dbContext.GetScope();
            int? id = scope.Connection.ExecuteScalar<int?>(
                "SELECT iHdTicketId FROM tHdTicket WHERE CONTAINS(FullTextSearch, N'_?_')",
                transaction: scope.Transaction);
        }

        /// <summary>
        /// Hashes the database name and server name joined by a semicolon with SHA-1. Style 1
        /// renders the bytes as hexadecimal text with a 0x prefix. The same database on the same
        /// server therefore always gives the same string.
        /// </summary>
        public string GetDbHash()
        {
            Log.Trace("");
            using var scope = this.dbContext.GetScope();
            return scope.Connection.ExecuteScalar<string>(
                "select convert(varchar(40), hashbytes('sha1', DB_NAME()+';'+@@SERVERNAME), 1)",
                transaction: scope.Transaction);
        }

        /// <summary>
        /// The SELECT has no FROM, so it yields exactly one row and QueryFirstAsync cannot fail for
        /// lack of rows. The column aliases Version, Edition and Details map by name onto
        /// SqlServerInfo.
        /// </summary>
        public async Task<SqlServerInfo> GetSqlServerInfoAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = this.dbContext.GetScope();
            string sql =
                @"SELECT CONVERT(nvarchar(128), SERVERPROPERTY('ProductVersion')) [Version],
                    CONVERT(nvarchar(128), SERVERPROPERTY('Edition')) [Edition],
                    @@Version [Details]";

            return await scope.Connection.QueryFirstAsync<SqlServerInfo>(
                new CommandDefinition(
                    commandText: sql,
                    transaction: scope.Transaction,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken));
        }
    }
}
