/*
 * A console tool that exports asset objects from the database to a CSV file. Main parses the
 * switches, checks the required ones and their values, configures Db's connection and splits /cols
 * into column names. It then resolves those names, the template folder and the not-empty property
 * through Db before making one GetData call. Each returned row is written as strings through
 * CsvWriter. The exit code is 0 on success and 1 on any parsing, validation, database or
 * empty-result error.
 */
using System;
using System.Collections.Generic;
using Mimerex.ExportUtil;
using System.Data;
using System.Reflection;
using Mimerex.Global;


namespace Mimerex.ExportUtil
{
	/// <summary>
	/// Registers the eight switches under CmdParam ids; the teplatefolder id is matched by the
	/// switch name "templatefolder".
	/// </summary>
	class CmdLine : Mimerex.CmdLine
	{
		public CmdLine():base()
		{
			AddParam("csv", (int)CmdParam.csv);
			AddParam("db", (int)CmdParam.db);
			AddParam("server", (int)CmdParam.server);
			AddParam("con", (int)CmdParam.con);
			AddParam("cols", (int)CmdParam.cols);
			AddParam("notempty", (int)CmdParam.notempty);
			AddParam("templatefolder", (int)CmdParam.teplatefolder);
			AddParam("where", (int)CmdParam.where);
		}

		public CmdLineParameter this[CmdParam cmdParam]
		{
			get { return base[(int)cmdParam]; }
		}
	}

	class Program
	{
		static CmdLine CmdLine = new CmdLine();
		static List<string> Columns = new List<string>();

		private static void ShowHelp()
		{
			Console.WriteLine(@"
Syntax: 
-------
ExportUtil /csv <file> {[/con <conn. string>] | [/server <name> /db <name>]}
           /cols <columnlist> 
           {[/NotEmpty <column>] | [/TemplateFolder <name>] | [/where <filter>]}


Params:
-------
 /csv <filepath>        - path and filename to exported CSV. 
                          File will be overwritten!
 /con <conn. string>    - MIMEREX Asset database connection string (see note).
 /db <name>             - MIMEREX database name (see note).
 /server <name>         - SQL Server instance name (see note).
 /cols <columnlist>     - List of exported columns (see below).
 /NotEmpty <column>     - Export objects, where <column> value is not empty.
                          Column not need to be listed in /cols.
 /TemplateFolder <name> - Name of the template folder which contains object.
                          Only these object classes will be exported.
 /where <filter>        - Filter in SQL syntax - see documentation on the web.

Columns:
--------
List of exported columns. Can be:
  1) special object atributes:
     - @id       - object ID.
     - @name     - object name in the Asset tree.
     - @class    - object class.
     - @path     - tree path.
     - @adguid   - GUID from Active Directory.
  2) any of the object property name (with or without diacritics). Property
     names must be enclosed with brackets ([name]).

Note:
-----
You can use ""/con"" switch and specify exact connection string, or just use
simple ""/server"" and ""/db"" switches with correct SQL server and database 
name.

Example:
--------
ExportUtil /csv ""d:\Data\Export.csv"" /server server\sql2005 /db mimerex
           /cols ""@id,@name,[serial number],[price]"" 
           /where ""[@class] LIKE N'Mobile phone'""
");
		
		}

		private static void ShowBanner()
		{
			String version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			version = version.Substring(0, version.LastIndexOf("."));
			Console.WriteLine(@"MIMEREX Asset Management object export v{0}
Copyright (c) 2020 MIMEREX, spol. s r.o.
", version);
		}

		/// <summary>
		/// Each colored writer resets the console color after its line.
		/// </summary>
		private static void WriteRedLine(string str)
		{
			Console.ForegroundColor = ConsoleColor.Red;
			Console.WriteLine(str);
			Console.ResetColor();
		}

		private static void WriteYellowLine(string str)
		{
			Console.ForegroundColor = ConsoleColor.Yellow;
			Console.WriteLine(str);
			Console.ResetColor();
		}

		private static void WriteGreenLine(string str)
		{
			Console.ForegroundColor = ConsoleColor.DarkGreen;
			Console.WriteLine(str);
			Console.ResetColor();
		}


		static int Main(string[] args)
		{	
			ShowBanner();
			

			try
			{
				// Parse errors, such as unknown, repeated or unbound arguments, print their
				// message followed by the help text.
				CmdLine.Parse(args);
			}
			catch (Exception ex)
			{
				WriteRedLine(ex.Message);
				ShowHelp();
				return 1;
			}


			//check all needed params in command line
			foreach (CmdParam cmd in new CmdParam[] { CmdParam.csv , CmdParam.con, CmdParam.cols })
			{
				if (!CmdLine[cmd].IsPresent)
				{
					// /con may be left out only when both /server and /db are given, while /csv
					// and /cols are always required.
					if (!(cmd == CmdParam.con && CmdLine[CmdParam.server].IsPresent && CmdLine[CmdParam.db].IsPresent))
					{
						WriteRedLine(String.Format("Error: Missing parameter '{0}'", CmdLine[cmd].Name));
						ShowHelp();
						return 1;
					}
				}
			}

			//check all param values set properly
			foreach (CmdParam cmd in new CmdParam[] { CmdParam.db, CmdParam.csv, CmdParam.server, CmdParam.con, CmdParam.cols, CmdParam.notempty, CmdParam.teplatefolder, CmdParam.where })
			{
				// Catches switches followed directly by another switch or by nothing, which Parse
				// leaves with a null Value.
				if (CmdLine[cmd].IsPresent && CmdLine[cmd].Value == null)
				{
					WriteRedLine(String.Format("Error: Parameter '{0}' needs value", CmdLine[cmd].Name));
					ShowHelp();
					return 1;
				}
			}

			// get params 

			if (CmdLine[CmdParam.con].IsPresent)
				Db.ConnectionString = CmdLine[CmdParam.con].Value;
			// These may be set alongside /con, in which case Db.ConnectionString still prefers the
			// explicit string.
			if (CmdLine[CmdParam.db].IsPresent && CmdLine[CmdParam.server].IsPresent)
			{
				Db.Server = CmdLine[CmdParam.server].Value;
				Db.Name = CmdLine[CmdParam.db].Value;
			}

			string cols = CmdLine[CmdParam.cols].Value;
			// Splits the list into names: bracketed names lose their brackets, and @ attributes
			// run to the next comma. For example, "@id,@name,[serial number],[price]" gives @id,
			// @name, serial number and price. A space after a comma is reported as an unexpected
			// character.
			while (cols.Length > 0)
			{
				if (cols.Substring(0, 1) == "[")
				{
					int i = cols.IndexOf(']');
					if (i < 0)
					{
						WriteRedLine(String.Format("Error: Parsing columns - closing bracket (\']\') not found.\nError near: {0}", cols));
						return 1;
					}
					Columns.Add(cols.Substring(1, i - 1));
					cols = cols.Substring(i + 1);
					// Drops the single comma after a bracketed name; without this, the next pass
					// would see ',' and fail.
					if (cols.Length > 0 && cols.Substring(0, 1) == ",")
						cols = cols.Substring(1);
				}
				else if (cols.Substring(0, 1) == "@")
				{
					int i = cols.IndexOf(',');
					if (i < 0)
					{
						Columns.Add(cols);
						cols = "";
					}
					else
					{
						Columns.Add(cols.Substring(0, i));
						cols = cols.Substring(i + 1);
					}
				}
				else
				{
					WriteRedLine(String.Format("Error: Parsing columns - unexpected character '{0}'.\nError near: {1}", cols.Substring(0,1), cols));
					return 1;
				}
			}

			// ship to be exported
			Properties CsvProps = new Properties();
			PropertyKind notEmptyKind = null;

			try
			{
				// The version check is the first query, so it also opens the shared connection.
				Db.CheckDbVersion();

				string classIdList = "";

				if (CmdLine[CmdParam.teplatefolder].IsPresent)
				{
					// Left empty when no folder is given, which GetData reads as no class filter.
					classIdList = Db.GetTemplateClasses(CmdLine[CmdParam.teplatefolder].Value);			
				}
				
				foreach (string col in Columns)
				{
					if (col.StartsWith("@"))
					{
						// Special attributes get Id 0 and no column name, so GetData selects them
						// through its fixed aliases.
						if (col != "@id" && col != "@name" && col != "@path" && col != "@class" && col != "@adguid")
							throw new Exception("Error: Unknown special atribute '" + col + "'.");
						else
							CsvProps.Add(new PropertyKind(0, col, null));
					}
					else
					{
						// Each named column must match exactly one property, or the resulting
						// exception ends the export.
						PropertyKind prop = Db.GetPropertyKindByName(col);
						CsvProps.Add(prop);
					}
				}

				if (CmdLine[CmdParam.notempty].IsPresent)
				{
					notEmptyKind = Db.GetPropertyKindByName(CmdLine[CmdParam.notempty].Value);
				}

				String where = null;
				if (CmdLine[CmdParam.where].IsPresent)
					where = CmdLine[CmdParam.where].Value;

				Console.WriteLine("Executing SQL query");
				DataTable dt = Db.GetData(CsvProps, notEmptyKind, classIdList, where);
				// Returns before the CsvWriter is created, so no file is written when nothing
				// matches.
				if (dt.Rows.Count == 0)
				{
					WriteRedLine("Error: DB contains no suitable object to export.");
					return 1;
				}
				using (CsvWriter writer = new CsvWriter(CmdLine[CmdParam.csv].Value))
				{
					int lineNum = 0;
					List<string> headers = new List<string>();
					// Headers come from the result's column names, that is, the @ attributes and
					// the properties' stored names.
					foreach (DataColumn dtc in dt.Columns)
					{
						headers.Add(dtc.ColumnName);
					}
					writer.WriteHeaders(headers);

					foreach (DataRow dr in dt.Rows)
					{
						lineNum++;
						List<string> rowData = new List<string>();

						foreach (object col in dr.ItemArray)
						{
							// Every cell goes through ToString, so DBNull values become empty
							// strings.
							string value = col.ToString();
							rowData.Add(value);
						}
						writer.WriteCells(rowData);

						// Progress is printed every 1000 rows.
						if (lineNum % 1000 == 0)
							Console.WriteLine($"Line: {lineNum}");
					}
					writer.Close();
					Console.WriteLine($"Exported {lineNum} lines");
				}
			}
			catch (Exception ex)
			{
				// Prints the full exception, including any inner database error and the stack
				// trace.
				WriteRedLine(ex.ToString());
				return 1;
			}

			return 0;
		}
	}
}
