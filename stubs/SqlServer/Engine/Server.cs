// Stand-in for SQL Server: the server's settings (data folder) and the sink a statement's results go to.
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Engine
{
	public sealed class Server
	{
		public readonly string DataFolder;

		public Server(string dataFolder)
		{
			DataFolder = Path.GetFullPath(dataFolder);
			Directory.CreateDirectory(DataFolder);
		}

		public string DatabasePath(string name)
		{
			// Characters other than letters, digits, '_', '-' and '.' turn into '_' and the name
			// is lowercased, so names such as "a b" and "a_b" share one file here, whereas SQL
			// Server keeps them as separate databases.
			var safe = new string(name.Select(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.' ? c : '_').ToArray());
			return Path.Combine(DataFolder, safe.ToLowerInvariant() + ".db");
		}

		public IEnumerable<string> Databases() =>
			Directory.GetFiles(DataFolder, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n);
	}

	/// <summary>Where statements send result sets, row counts, messages and transaction changes.</summary>
	public interface IResultSink
	{
		void Rows(IList<Column> columns, List<object[]> rows);
		void Done(ushort curCmd, long? count);
		void Info(string text, int number = 0, byte severity = 0);
		void TranBegin(long id);
		void TranEnd(bool commit, long id);
	}

	/// <summary>Collects result sets (INSERT ... EXEC, --apply).</summary>
	public sealed class CollectingSink : IResultSink
	{
		public readonly List<(IList<Column> columns, List<object[]> rows)> Sets = new();
		public readonly IResultSink Inner;
		public CollectingSink(IResultSink inner) { Inner = inner; }
		public void Rows(IList<Column> columns, List<object[]> rows) => Sets.Add((columns, rows));
		public void Done(ushort curCmd, long? count) { }
		public void Info(string text, int number = 0, byte severity = 0) => Inner?.Info(text, number, severity);
		public void TranBegin(long id) => Inner?.TranBegin(id);
		public void TranEnd(bool commit, long id) => Inner?.TranEnd(commit, id);
	}

	public sealed class ConsoleSink : IResultSink
	{
		public void Rows(IList<Column> columns, List<object[]> rows)
		{
			Console.WriteLine(string.Join(" | ", columns.Select(c => c.Name)));
			foreach (var r in rows) Console.WriteLine(string.Join(" | ", r.Select(v => v?.ToString() ?? "NULL")));
		}
		public void Done(ushort curCmd, long? count) { }
		public void Info(string text, int number = 0, byte severity = 0) => Console.WriteLine(text);
		public void TranBegin(long id) { }
		public void TranEnd(bool commit, long id) { }
	}
}
