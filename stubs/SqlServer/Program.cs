// Stand-in for SQL Server on this machine: listens on 127.0.0.1 and speaks enough TDS 7.4 for
// Microsoft.Data.SqlClient; keeps each database in a SQLite file. Not a database engine of its own.
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using SqlServerStandIn.Engine;
using SqlServerStandIn.Tds;

int port = 1433;
string data = Path.Combine(Path.GetTempPath(), "mimerex-sql");
string apply = null, db = null;
for (int i = 0; i < args.Length; i++)
{
	switch (args[i])
	{
		case "--port": port = int.Parse(args[++i]); break;
		case "--data": data = args[++i]; break;
		case "--apply": apply = args[++i]; break;
		case "--db": db = args[++i]; break;
		default:
			Console.Error.WriteLine("usage: SqlServer [--port N] [--data FOLDER] [--apply SCRIPTS --db NAME]");
			return 2;
	}
}

var server = new Server(data);

if (apply != null)
{
	if (db == null) { Console.Error.WriteLine("--apply needs --db NAME"); return 2; }
	return ApplyScripts(server, apply, db);
}

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}, data in {server.DataFolder}");
int spid = 50;
while (true)
{
	var socket = listener.AcceptSocket();
	socket.NoDelay = true;
	var connection = new TdsConnection(socket, server, Interlocked.Increment(ref spid));
	new Thread(connection.Run) { IsBackground = true }.Start();
}

static int ApplyScripts(Server server, string folder, string db)
{
	var files = Directory.Exists(folder)
		? Directory.GetFiles(folder, "*.sql", SearchOption.AllDirectories).OrderBy(f => Path.GetRelativePath(folder, f), StringComparer.Ordinal).ToList()
		: new List<string> { folder };
	using var session = new Session(server, db, 1);
	int failed = 0, ran = 0;
	var sink = new ConsoleSink();
	foreach (var file in files)
	{
		var text = File.ReadAllText(file);
		var batches = Regex.Split(text, @"^\s*GO\s*(?:\d+\s*)?(?:--.*)?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
		int n = 0;
		foreach (var batch in batches)
		{
			n++;
			if (string.IsNullOrWhiteSpace(batch)) continue;
			ran++;
			try
			{
				session.ExecuteBatch(batch, sink);
			}
			catch (SqlError e)
			{
				failed++;
				Console.Error.WriteLine($"{Path.GetFileName(file)} batch {n} line {e.LineNumber}: Msg {e.Number}: {e.Message}");
			}
		}
	}
	Console.WriteLine($"{files.Count} file(s), {ran} batch(es) run into '{db}', {failed} failed.");
	return failed == 0 ? 0 : 1;
}
