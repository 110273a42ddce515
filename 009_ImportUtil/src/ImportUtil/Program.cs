/*
 * Runs the command-line CSV import. It parses switches, checks that they are present, have values
 * and are consistent, and then opens one SqlConnection. Over that connection it checks the
 * database version, validates -parentnodeid and picks the system person. It then configures the
 * Mimerex API on the same connection, builds ImportCsvSettings and calls ImportCsv.Run. Without
 * -import the run only checks the data. Exit codes are 0 on success, 1 for most errors and -1 for
 * a bad -parentnodeid.
 */
using Mimerex;
using Mimerex.API.AM;
using Mimerex.API.AM.Model.CsvImport;
using Mimerex.API.Setting;
using Microsoft.Data.SqlClient;
using System;
using System.IO;

namespace ImportUtil
{
	class Program
	{
		/// <summary>
		/// -conn takes priority. For example, "-server S -db D" without -conn gives "Data
		/// Source=S;Initial Catalog=D;" with integrated security. With neither form given, the
		/// result is null.
		/// </summary>
		static string ConnectionString { get { 
			if( cmd[CmdParam.Conn].IsPresent)
				{
					return cmd[CmdParam.Conn].Value;
				}
			if( cmd[CmdParam.Server].IsPresent && cmd[CmdParam.Db].IsPresent)
				{
				return "Data Source=" + cmd[CmdParam.Server].Value + ";Initial Catalog=" + cmd[CmdParam.Db].Value + ";Integrated Security=True;TrustServerCertificate=True";
				}
			return null;
        } }

		static CmdLine cmd = new CmdLine();

		static string[] keyFields;
		static string DateTimeFormat;
        static string Separator;
		static Mimerex.API.Utils.IFormattedTextWriter outputWriter = new FormattedTextWriterCmdUtil();

		static void ShowHelp()
		{
			outputWriter.WriteLine(@"
Syntax: ImportUtil.exe <parameters>

Parameters:
  -input [CSV file]         - input CSV file
  -conn [connection string] - database connection string
  -server [servername]      - SQL server name (optional, if not specified 
                              connection string)
  -db [dbname]              - database name (optional, if not specified 
                              connection string)
  -separator                - specify separator used in CSV file
  -keyfields [key columns]  - list of key columns separated by comma (optional)
  -class [object kind]      - object kind
  -import                   - data will be stored to DB; if not set, data will
                              be only checked (optional)
  -force                    - data will be imported despite errors occurs; if 
                              not set and errors occurs, data will not be 
                              imported (optional)
  -scrapped                 - search for existing object in 
                              ""scrapped inventory""
  -parentnodeid [node Id]   - new objects will be imported into node
                              with specified Id
");
		}

		static void WriteRedLine(string message)
		{
			outputWriter.SetTextColor(ConsoleColor.Red);
			outputWriter.WriteLine(message);
			outputWriter.ResetColor();
		}

		static int Main(string[] args)
		{
			outputWriter.WriteLine("---------------------- Import Util ----------------------");

			// These statics are reset before each parse because later code only assigns them when
			// the matching switch is present.
			keyFields = null;
			DateTimeFormat = null;

			try
			{
				cmd.Parse(args);
			}
			catch (Exception ex )
			{
				WriteRedLine(ex.Message); 
				ShowHelp();
				return 1;
			}

			if (cmd[CmdParam.HelpShort].IsPresent || cmd[CmdParam.Help].IsPresent)
			{
				ShowHelp();
				return 0;
			}

			// Check parameters

			foreach( int i in new int[] { (int)CmdParam.Input, (int)CmdParam.Conn } )
			{
				// -input is always required. -conn is also required unless both -server and -db
				// are given.
				if(
					!cmd[i].IsPresent
					&& !(i == (int)CmdParam.Conn && cmd[CmdParam.Server].IsPresent && cmd[CmdParam.Db].IsPresent)
				)
				{
					WriteRedLine(string.Format("  Error: Missing parameter '{0}'", cmd[i].Name));
					ShowHelp();
					return 1;
				}
			}

            foreach (int i in new int[] { (int)CmdParam.Db, (int)CmdParam.Input, (int)CmdParam.Server, (int)CmdParam.Conn, (int)CmdParam.Class, (int)CmdParam.Keyfields })
            {
                // Parse leaves Value null when a switch is last or is followed directly by another
                // switch, as in "-class -import".
                if (cmd[i].IsPresent && cmd[i].Value == null)
                {
					WriteRedLine(string.Format("  Error: Parameter '{0}' needs value", cmd[i].Name));
					ShowHelp();
					return 1;
				}
			}

			if (cmd[CmdParam.Keyfields].IsPresent)
			{
				// The string is lower-cased and split on commas but not trimmed. For example,
				// "NodeId, Name" gives "nodeid" and " name", and the "nodeid" entry then fails
				// because there are two keys. "NodeId" alone is accepted.
				keyFields = cmd[CmdParam.Keyfields].Value.ToLower().Split(',');
				foreach(string key in keyFields)
                {
					if(key.Trim() == "nodeid" && keyFields.Length > 1)
                    {
						WriteRedLine($"  Error: Parameter –keyfields with column NodeId cannot be used with any other column'");
						ShowHelp();
						return 1;
					}
                }
            }

			if( cmd[CmdParam.DateTimeFormat].IsPresent)
			{
				DateTimeFormat = cmd[CmdParam.DateTimeFormat].Value;
			}

            if (cmd[CmdParam.Separator].IsPresent)
            {
                Separator = cmd[CmdParam.Separator].Value;
            }

            // Check Mimerex version

            try
			{
				using (SqlConnection conn = new SqlConnection(ConnectionString))
				{
					conn.Open();

					// --- Check compatibility Mimerex version---
					string message;
					// An incompatible database version ends the run before anything else touches
					// the database.
					if (!GarteMex.CheckDbVersion(conn, out message))
					{
						WriteRedLine(message);
						return 1;
					}
					int parentNodeId = 0;
					if (cmd.IsPresent((int)CmdParam.ParentNodeId))
                    {
						// The id must parse as an int and must also exist as an intNodeId row. It
						// stays 0 when the switch is absent.
						if(!int.TryParse(cmd.GetStringValue((int)CmdParam.ParentNodeId), out parentNodeId))
						{
							WriteRedLine($"Error: Parameter -parentnodeid must be a number");
							return -1;
                        }
						using (SqlCommand parentCmd = new SqlCommand($"SELECT intNodeId FROM tblNode WHERE intNodeId = @id", conn))
						{
							parentCmd.Parameters.AddWithValue("@id", parentNodeId);
							if (parentCmd.ExecuteScalar() == null)
							{
								WriteRedLine($"Error: Object ID {parentNodeId} of parameter -parentnodeid does not exist in database");
								return -1;
							}
						}
					}

					int admin = 0;
					using (SqlCommand sqlCmd = new SqlCommand("SELECT TOP 1 iPersonId FROM tPerson WHERE bPersonSystem = 1", conn))
					{
						// With no system person row, ExecuteScalar returns null and the id 1 is
						// used instead.
						admin = (int)(sqlCmd.ExecuteScalar() ?? 1);
					}
					// The library is initialised before the providers are installed. The API then
					// reuses this open connection, with no transaction.
					APIConfig.InitLibrary();
					APIConfig.ConfigureMimerexAPI(admin, conn, null, ConnectionString);
					if ( string.IsNullOrEmpty(Separator))
					{
						// The default separator is read only after the API has been configured on
						// this connection.
						Separator = Mimerex.API.Common.DbProperty.ImportCSVColumnSeparator;
					}
					FileStream inputFile;
					try
					{
						// FileMode.Open requires an existing file. Any open error is reported as a
						// single message.
						inputFile = new FileStream(cmd[(int)CmdParam.Input].Value, FileMode.Open);
					}
					catch (Exception)
					{
						WriteRedLine($"Error: Can't access input CSV file.");
						return 1;
					}

					ImportCsvSettings settings =
						new ImportCsvSettings()
						{
							InputFileStream = inputFile,
							Settings = new ImportCsvSettingsInternal()
							{
								ConnectionString = Program.ConnectionString,
								DbName = cmd.GetStringValue((int)CmdParam.Db),
								ServerName = cmd.GetStringValue((int)CmdParam.Server),
								ProgressReporter = new ImportCsvProgress() { TextWriter = outputWriter },

								ImportToDb = cmd[(int)CmdParam.Import].IsPresent,
								DateTimeFormat = DateTimeFormat,
								ImportObjectKind = cmd.GetStringValue((int)CmdParam.Class),
								IncludeScrapped = cmd.IsPresent((int)CmdParam.Scrapped),
								SkipErrors = cmd.IsPresent((int)CmdParam.Force),
								Separator = Separator,
								ImportedObjectsParentId = parentNodeId,
								Origin = ImportOrigin.CmdUtil,
								ImportedByPersonId = admin,
								Action = cmd[(int)CmdParam.Import].IsPresent ? ImportAction.Import : ImportAction.Check
							}
						};
					// This is still null when -keyfields was not given.
					settings.Settings.keyFields = keyFields;

					bool failed = false;
					try
					{
						ImportCsv.Run(settings);
					}
					catch (Exception ex)
					{
						// An import failure is printed, and Main returns 1 after disposing the
						// library.
						WriteRedLine(ex.Message);
						failed = true;
					}

					// Reached after both success and a caught import failure, so the library is
					// disposed before the exit code is returned.
					APIConfig.DisposeLibrary();
					if (failed)
						return 1;
				}
			}
			catch( Exception ex )
			{
				// Connection or database errors end up here and are printed in full, including the
				// stack trace.
				WriteRedLine(ex.ToString());
                return 1;
            }

			return 0;
		}
	}
}
