/*
 * Runs both database version gates against fresh databases built from Database/. Open can apply
 * one SQL change to a database before either check sees it. GarteMex.CheckDbVersion reports its
 * result as a bool plus a message, while Db.CheckDbVersion throws an Exception to refuse a
 * database and returns normally to accept it.
 */
using Microsoft.Data.SqlClient;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.Database.Tests;

// The version gates the programs pass before they touch a database: 015's GarteMex.CheckDbVersion (ImportUtil,
// ImportAD, ExportUtil) and 010's Db.CheckDbVersion (the service), against a database made from Database/.
public class DbVersionTests
{
    /// <summary>
    /// Returns an open connection that the caller owns and disposes. The optional change has
    /// already been executed on it.
    /// </summary>
    static SqlConnection Open(string connectionString, string? change = null)
    {
        var connection = new SqlConnection(connectionString);
        connection.Open();
        if (change != null)
        {
            using var command = new SqlCommand(change, connection);
            command.ExecuteNonQuery();
        }
        return connection;
    }

    [Fact]
    public void FreshDatabasePassesBothChecks()
    {
        using var connection = Open(TestSqlServer.NewDatabase("DbVersion"));
        // The message doubles as the assertion's failure text, so a refusal shows why it happened.
        Assert.True(GarteMex.CheckDbVersion(connection, out var message), message);
        Assert.Equal("", message);
        // Passing means no exception is thrown.
        Mimerex.Global.Db.CheckDbVersion(connection);
    }

    [Fact]
    public void AnotherVersionIsRefusedByBothChecks()
    {
        // Setting both the integer and the text version to 263 makes the database one behind the
        // 264 that the asserted message names.
        using var connection = Open(TestSqlServer.NewDatabase("DbVersion"), "UPDATE tDb SET iDbVersion = 263, Version = N'263'");
        Assert.False(GarteMex.CheckDbVersion(connection, out var message));
        Assert.Equal("Error: Database is version 263, program requires version 264", message);
        var e = Assert.Throws<Exception>(() => Mimerex.Global.Db.CheckDbVersion(connection));
        Assert.Contains("it is in version 263", e.Message);
    }

    [Fact]
    public void VersionMarker100ReadsTheVersionText()
    {
        // With iDbVersion set to 100, both checks report the Version text (265) and not the
        // integer.
        using var connection = Open(TestSqlServer.NewDatabase("DbVersion"), "UPDATE tDb SET iDbVersion = 100, Version = N'265'");
        Assert.False(GarteMex.CheckDbVersion(connection, out var message));
        Assert.Contains("version 265", message);
        Assert.Contains("it is in version 265", Assert.Throws<Exception>(() => Mimerex.Global.Db.CheckDbVersion(connection)).Message);
    }

    [Fact]
    public void InstanceCheckRefusesADatabaseOfAnotherKind()
    {
        using var connection = Open(TestSqlServer.NewDatabase("DbVersion"), "UPDATE tDb SET sDb = N'other'");
        // Only the service's check is asserted here, and it rejects a changed sDb before any
        // version comparison message.
        Assert.Equal("The database has an unknown schema", Assert.Throws<Exception>(() => Mimerex.Global.Db.CheckDbVersion(connection)).Message);
    }
}
