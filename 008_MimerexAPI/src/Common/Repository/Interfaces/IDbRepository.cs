/*
 * Declares reads about the database and its server: culture, server name, tDb info both sync and
 * async, a hash string, SQL Server info and an FTS test.
 */
using Mimerex.API.Common.Model.Database;
using Dapper;
using System.Globalization;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IDbRepository
{
    CultureInfo GetCultureInfo();

    string GetServerName();

    tDb GetInfo();

    Task<tDb> GetInfoAsync(CancellationToken cancellationToken);

    void TestFts();

    string GetDbHash();

    Task<SqlServerInfo> GetSqlServerInfoAsync(CancellationToken cancellationToken);
}
