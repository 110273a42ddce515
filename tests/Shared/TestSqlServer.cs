// Test helper shared by the test projects that need a database (each links it with
// <Compile Include="../Shared/*.cs" />). The server is the one MIMEREX_SQL names ("host,port": CI starts
// the SQL Server stand-in before the tests); without it, the stand-in (stubs/SqlServer) is started here as a
// child process on a free port of 127.0.0.1 with a fresh data folder, and stopped when the test run ends.
// Each fixture takes a database of its own, made fresh and, if asked, filled from the scripts in Database/.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;

namespace Mimerex.Tests.Shared
{
	public static class TestSqlServer
	{
		static readonly Lazy<string> server = new(Start, LazyThreadSafetyMode.ExecutionAndPublication);
		static Process process;
		static string dataFolder;

		/// <summary>"host,port" of the server the tests use.</summary>
		public static string Server => server.Value;

		public static string ConnectionString(string database) =>
			$"Server={Server};Database={database};User Id=sa;Password=stand-in;Encrypt=False;TrustServerCertificate=True";

		/// <summary>A new, empty database (name: prefix and a fresh suffix); with <paramref name="schema"/> the
		/// scripts of Database/ are run into it. Returns its connection string.</summary>
		public static string NewDatabase(string prefix, bool schema = true)
		{
			var name = prefix + "_" + Guid.NewGuid().ToString("N").Substring(0, 12);
			using (var master = new SqlConnection(ConnectionString("master")))
			{
				master.Open();
				using var create = new SqlCommand($"CREATE DATABASE [{name}]", master);
				create.ExecuteNonQuery();
			}
			var connectionString = ConnectionString(name);
			if (schema) ApplyScripts(connectionString, Path.Combine(RepositoryRoot(), "Database"));
			return connectionString;
		}

		/// <summary>The first column of the first row that the SQL gives on the database; the values go as parameters.</summary>
		public static object Scalar(string connectionString, string sql, params (string Name, object Value)[] parameters)
		{
			using var connection = new SqlConnection(connectionString);
			connection.Open();
			using var command = new SqlCommand(sql, connection);
			foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
			return command.ExecuteScalar();
		}

		/// <summary>Runs each *.sql file of the folder (file-name order; sub-folders such as Tenants/ are other databases)
		/// batch by batch (split on GO lines).</summary>
		public static void ApplyScripts(string connectionString, string folder)
		{
			var files = Directory.GetFiles(folder, "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal);
			using var connection = new SqlConnection(connectionString);
			connection.Open();
			foreach (var file in files)
				foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*(?:--.*)?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
				{
					if (string.IsNullOrWhiteSpace(batch)) continue;
					using var command = new SqlCommand(batch, connection);
					try { command.ExecuteNonQuery(); }
					catch (SqlException e) { throw new InvalidOperationException($"{Path.GetFileName(file)}: {e.Message}", e); }
				}
		}

		static string RepositoryRoot()
		{
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs", "SqlServer"))) dir = dir.Parent;
			return dir?.FullName ?? throw new InvalidOperationException("repository root (with stubs/SqlServer) not found above " + AppContext.BaseDirectory);
		}

		static string Start()
		{
			var named = Environment.GetEnvironmentVariable("MIMEREX_SQL");
			if (!string.IsNullOrWhiteSpace(named)) return named.Trim();

			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			dataFolder = Path.Combine(Path.GetTempPath(), "mimerex-sql-test-" + Guid.NewGuid().ToString("N"));
			// The stand-in is built beside the test project (ProjectReference with ReferenceOutputAssembly=false),
			// in the same configuration.
			var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
			var dll = Path.Combine(RepositoryRoot(), "stubs", "SqlServer", "bin", configuration, "net10.0", "SqlServer.dll");
			process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {port} --data \"{dataFolder}\"")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			})!;
			process.OutputDataReceived += (_, _) => { };
			process.ErrorDataReceived += (_, _) => { };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			AppDomain.CurrentDomain.ProcessExit += (_, _) => Stop();
			var deadline = DateTime.UtcNow.AddSeconds(30);
			while (true)
			{
				try
				{
					using var client = new TcpClient();
					client.Connect(IPAddress.Loopback, port);
					break;
				}
				catch (SocketException) when (DateTime.UtcNow < deadline && !process.HasExited)
				{
					Thread.Sleep(100);
				}
			}
			return $"127.0.0.1,{port}";
		}

		static void Stop()
		{
			SqlConnection.ClearAllPools();
			try { process?.Kill(); process?.WaitForExit(5000); } catch (InvalidOperationException) { }
			try { if (dataFolder != null) Directory.Delete(dataFolder, true); } catch (IOException) { }
		}
	}
}
