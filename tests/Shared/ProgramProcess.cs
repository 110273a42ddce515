// Test helper shared by the tests that start a built program of the repository (the REST API, the web
// site) as its user starts it: its own Program and appsettings.json, its project folder as working
// folder, on a free port of 127.0.0.1, ConnectionStrings:Db from the environment; stopped on Dispose.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Mimerex.Tests.Shared
{
	public sealed class ProgramProcess : IDisposable
	{
		readonly Process process;
		readonly StringBuilder output = new();

		public int Port { get; } = FreePort();

		/// <summary>What the program has written to its console so far.</summary>
		public string Output { get { lock (output) return output.ToString(); } }

		/// <param name="projectFolder">the part's folder, e.g. 019_MimerexRestApi</param>
		/// <param name="assemblyName">its program's assembly, e.g. Mimerex.RestApi</param>
		public ProgramProcess(string projectFolder, string assemblyName, string connectionString)
		{
			var buildDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
			var framework = Path.GetFileName(buildDir);
			var configuration = Path.GetFileName(Path.GetDirectoryName(buildDir));
			var projectDir = Path.GetFullPath(Path.Combine(buildDir, "../../../../..", projectFolder));
			var dll = Path.Combine(projectDir, "bin", configuration!, framework, assemblyName + ".dll");

			process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{Port}")
			{
				WorkingDirectory = projectDir,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				Environment = { ["ConnectionStrings__Db"] = connectionString },
			})!;
			process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
			process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();

			var deadline = DateTime.UtcNow.AddSeconds(90);
			while (true)
			{
				if (process.HasExited)
					throw new InvalidOperationException($"{assemblyName} ended with code {process.ExitCode}:\n{output}");
				try
				{
					using var socket = new TcpClient();
					socket.Connect(IPAddress.Loopback, Port);
					return;
				}
				catch (SocketException) when (DateTime.UtcNow < deadline)
				{
					Thread.Sleep(200);
				}
			}
		}

		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			if (!process.HasExited)
			{
				process.Kill(entireProcessTree: true);
				process.WaitForExit(10000);
			}
			process.Dispose();
		}
	}
}
