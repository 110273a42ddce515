/*
 * Maps each lower-case switch name to its CmdParam id on the Mimerex.CmdLine base. The typed
 * indexer turns the enum back into that id. The base matches names exactly, so "-Input" is
 * reported as an unknown parameter, and "-h" and "-help" are separate ids that Program treats the
 * same.
 */
using Mimerex;

namespace ImportUtil
{
	/// <summary>
	/// Each value is the integer id given to Mimerex.CmdLine. Count is not registered as a switch.
	/// </summary>
	public enum CmdParam
	{
		Input,
		Conn,
		Help,
		HelpShort,
		Server,
		Db,
		Keyfields,
		DateTimeFormat,
		Class,
		Import,
		Force,
		Scrapped,
		ParentNodeId,
		Separator,
		Count
	};

	class CmdLine : Mimerex.CmdLine
	{
		public CmdLine()
		{
			AddParam("h", (int)CmdParam.HelpShort);
			AddParam("help", (int)CmdParam.Help);
			AddParam("input", (int)CmdParam.Input);
			AddParam("conn", (int)CmdParam.Conn);
			AddParam("server", (int)CmdParam.Server);
			AddParam("db", (int)CmdParam.Db);
			AddParam("keyfields", (int)CmdParam.Keyfields);
			AddParam("datetimeformat", (int)CmdParam.DateTimeFormat);
			AddParam("class", (int)CmdParam.Class);
			AddParam("import", (int)CmdParam.Import);
			AddParam("force", (int)CmdParam.Force);
			AddParam("scrapped", (int)CmdParam.Scrapped);
			AddParam("parentnodeid", (int)CmdParam.ParentNodeId);
			AddParam("separator", (int)CmdParam.Separator);
			
		}

		/// <summary>
		/// Looking up Count, or any value that was never registered, fails in the base dictionary
		/// lookup.
		/// </summary>
		public CmdLineParameter this[CmdParam cmdParam]
		{
			get
			{
				return base[(int)cmdParam];
			}
		}
	}
}
