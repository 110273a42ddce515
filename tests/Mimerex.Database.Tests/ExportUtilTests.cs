/*
 * ExportDatabase builds one database holding four computer nodes with their NodeCust values and
 * records the node ids in insertion order. ExportUtilTests shares that database across its tests
 * and runs the tool's Main in-process through reflection. Run resets the program's static fields,
 * redirects the console, and returns the exit code, the CSV lines and the captured output. Each
 * test then compares the header and the sorted data rows, because the row order is not fixed.
 */
using System.Reflection;
using Microsoft.Data.SqlClient;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.Database.Tests;

/// <summary>A database made from Database/ holding three computers, as the product's own rows would hold them.</summary>
public sealed class ExportDatabase
{
    public string ConnectionString { get; } = TestSqlServer.NewDatabase("ExportUtil");
    /// <summary>
    /// The entries at 0 to 3 match the four Node calls below, in the same order.
    /// </summary>
    public List<int> NodeIds { get; } = new();

    public ExportDatabase()
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        // Inserts one class-5 node with the path "Company\" + name, then its NodeCust row. A null
        // serial or price is stored as DBNull, and these become empty CSV fields later.
        void Node(string name, bool active, string? serial, string? price)
        {
            using var node = new SqlCommand("INSERT INTO tblNode (lintClassId, txtName, txtPath, IsActive) VALUES (5, @name, @path, @active); SELECT CAST(SCOPE_IDENTITY() AS int)", connection);
            node.Parameters.AddWithValue("@name", name);
            node.Parameters.AddWithValue("@path", "Company\\" + name);
            node.Parameters.AddWithValue("@active", active);
            // A direct int cast works because the SQL already casts SCOPE_IDENTITY to int.
            var id = (int)node.ExecuteScalar();
            NodeIds.Add(id);
            using var cust = new SqlCommand("INSERT INTO NodeCust (NodeId, SerialNumber, Price) VALUES (@id, @serial, @price)", connection);
            cust.Parameters.AddWithValue("@id", id);
            cust.Parameters.AddWithValue("@serial", (object?)serial ?? DBNull.Value);
            cust.Parameters.AddWithValue("@price", (object?)price ?? DBNull.Value);
            cust.ExecuteNonQuery();
        }
        // "Serial number" and "Price" are kinds of a new database (Database/099_data.sql), kept in NodeCust.
        Node("PC-01", true, "SN1", "12");
        Node("PC-02", true, null, "3");
        // This node is inactive, so it is missing from every expected output, even though it has a
        // serial and a price.
        Node("PC-03; old", false, "SN3", "40");
        Node("PC-04", true, "SN4", null);
    }
}

// ExportUtil (021) as its user starts it: its own Main and command line, against a database made from Database/.
public class ExportUtilTests : IClassFixture<ExportDatabase>
{
    readonly ExportDatabase database;
    public ExportUtilTests(ExportDatabase database) { this.database = database; }

    /// <summary>
    /// The true argument makes a missing or renamed Program type fail when the class initialises,
    /// not inside a test.
    /// </summary>
    static readonly Type Program = typeof(Mimerex.ExportUtil.Db).Assembly.GetType("Mimerex.ExportUtil.Program", true)!;

    /// <summary>Runs Main as a fresh process would: the program's static state (command line, columns, connection) starts empty.</summary>
    (int code, string[] csv, string output) Run(params string[] args)
    {
        // Main's static fields and Console.Out are process-wide, so runs are serialised on this
        // shared lock.
        lock (Program)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
            // The true argument lets Activator use a non-public CmdLine constructor.
            Program.GetField("CmdLine", flags)!.SetValue(null, Activator.CreateInstance(Program.Assembly.GetType("Mimerex.ExportUtil.CmdLine", true)!, true));
            Program.GetField("Columns", flags)!.SetValue(null, new List<string>());
            // Clearing the Db's cached connection fields makes each run connect again from its own
            // /con value.
            foreach (var name in new[] { "_Con", "_ConnectionString", "_Server", "_DbName" })
                typeof(Mimerex.ExportUtil.Db).GetField(name, flags)!.SetValue(null, null);
            var csv = Path.Combine(Path.GetTempPath(), "mimerex-export-" + Guid.NewGuid().ToString("N") + ".csv");
            var output = new StringWriter();
            var saved = Console.Out;
            // Console output is captured for the assertions and restored in the finally block,
            // even if Main throws.
            Console.SetOut(output);
            try
            {
                // A value starting with '/' would be read as a switch (the tool takes Windows paths): the path is given relative.
                var path = Path.GetRelativePath(Environment.CurrentDirectory, csv);
                // The fixed /csv and /con arguments go before the test's own arguments.
                var code = (int)Program.GetMethod("Main", flags)!.Invoke(null, new object[] { new[] { "/csv", path, "/con", database.ConnectionString }.Concat(args).ToArray() })!;
                // When no file was written the result is an empty array, which
                // NoMatchingObjectWritesNoFile relies on.
                return (code, File.Exists(csv) ? File.ReadAllLines(csv) : Array.Empty<string>(), output.ToString());
            }
            finally
            {
                Console.SetOut(saved);
                File.Delete(csv);
            }
        }
    }

    [Fact]
    public void ExportsActiveObjectsWithTheirPropertiesAsSemicolonCsv()
    {
        var (code, csv, output) = Run("/cols", "@id,@name,@class,[serial number],[price]");
        Assert.True(code == 0, output);
        // The header shows each property kind under its stored name ("Serial number"), not under
        // the lowercase form given in /cols.
        Assert.Equal("@id;@name;@class;Serial number;Price", csv[0]);
        var ids = database.NodeIds;
        // Rows are sorted before comparing. ids[2] is absent because PC-03 is inactive, and null
        // values give empty fields, so PC-02 becomes "id;PC-02;Computer;;3".
        Assert.Equal(new[] { $"{ids[0]};PC-01;Computer;SN1;12", $"{ids[1]};PC-02;Computer;;3", $"{ids[3]};PC-04;Computer;SN4;" }, csv.Skip(1).OrderBy(l => l));
        Assert.Contains("Exported 3 lines", output);
    }

    [Fact]
    public void WhereFiltersOnAPropertyThatIsNotExported()
    {
        // Price is filtered on but not exported: price '3' matches PC-02, and the name matches
        // PC-04.
        var (code, csv, output) = Run("/cols", "@name", "/where", "[price] = '3' or [@name] = 'PC-04'");
        Assert.True(code == 0, output);
        Assert.Equal(new[] { "@name", "PC-02", "PC-04" }, new[] { csv[0] }.Concat(csv.Skip(1).OrderBy(l => l)));
    }

    [Fact]
    public void NotEmptyKeepsObjectsWithAValue()
    {
        // PC-02 has no serial and PC-03 is inactive, which leaves PC-01 and PC-04.
        var (code, csv, output) = Run("/cols", "@name", "/NotEmpty", "serial number");
        Assert.True(code == 0, output);
        Assert.Equal(new[] { "@name", "PC-01", "PC-04" }, new[] { csv[0] }.Concat(csv.Skip(1).OrderBy(l => l)));
    }

    [Fact]
    public void NoMatchingObjectWritesNoFile()
    {
        var (code, csv, output) = Run("/cols", "@name", "/where", "[@name] = 'none'");
        // When no object matches, the exit code is 1 and no CSV file is created.
        Assert.Equal(1, code);
        Assert.Empty(csv);
        Assert.Contains("DB contains no suitable object to export", output);
    }
}
