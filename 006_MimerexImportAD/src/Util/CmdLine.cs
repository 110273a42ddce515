/*
 * Parses the program's command line. Switches are registered by id with AddParam and matched
 * without regard to case after a leading '-' or '/'. Each switch binds at most the one argument
 * that follows it, and every parse error is raised as a CmdLineException. MapCmdLineParameter
 * separately turns a ';'-separated override list into OverrideMap. Register all switches, call
 * Parse once, then query them by id.
 */
using System;
using System.Collections.Generic;

namespace Mimerex.ImportAD.Util
{
	// A copy of 021's Mimerex.CmdLine (case-insensitive switches), with the map overrides of this
	// program.
	public class CmdLine : IDisposable
	{
		/// <summary>
		/// Map overrides from the command line: "@key=attribute" takes the value from the directory
		/// attribute, "@key==value" writes the static value; several are separated by ';'. Keys are
		/// those of Db's property map (@company, @personalnumber, @tPersonCust_<column>, ...).
		/// </summary>
		public static class MapCmdLineParameter
		{
			public static Dictionary<string, Db.MapElement> OverrideMap = new Dictionary<string, Db.MapElement>();

			public static void Parse(string maps)
			{
				foreach (string map in maps.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
				{
					int i = map.IndexOf('=');
					// Rejects entries with no key before the first '=' or no leading '@'. For
					// example, "@company==Acme" gives i = 8, a static value "Acme" and the key
					// "@company".
					if (i <= 0 || map[0] != '@')
						throw new CmdLineException(String.Format("Error: bad map '{0}', expected @key=attribute or @key==value", map));
					bool isStatic = map.Length > i + 1 && map[i + 1] == '=';
					string value = map.Substring(i + (isStatic ? 2 : 1));
					// An empty value is stored as null, and a later entry for the same key
					// replaces an earlier one.
					OverrideMap[map.Substring(0, i)] = new Db.MapElement(value.Length == 0 ? null : value, isStatic);
				}
			}
		}

		public class CmdLineParameter
		{
			public string Name = "";
			public bool IsPresent = false;
			public string Value = null;

			internal CmdLineParameter()
			{}
		}
		
		Dictionary<int,CmdLineParameter> _cmdLineParams = new Dictionary<int, CmdLineParameter>();
		
		public CmdLine()
		{}
		
		public void AddParam(string param, int cmd)
		{
			foreach (KeyValuePair<int, CmdLineParameter> p in _cmdLineParams)
			{
				// Both the id and the name must be new, otherwise InvalidOperationException is
				// thrown.
				if (p.Key == cmd || p.Value.Name.CompareTo(param) == 0)
					throw new InvalidOperationException();
			}
			CmdLineParameter para = new CmdLineParameter();
			para.Name = param;
			_cmdLineParams.Add(cmd, para);
		}
		
		public void Parse(string[] cmdline)
		{
			CmdLineParameter curVal = null;
			foreach (string arg in cmdline)
			{
				// Any argument that starts with '-' or '/' is taken as a switch, so a value cannot
				// begin with either character.
				if (arg.Length > 0 && (arg[0] == '-' || arg[0] == '/'))
				{
					bool found = false;
					string a = arg.Substring(1).ToLower();
					foreach (CmdLineParameter c in _cmdLineParams.Values)
					{
						if (a.ToLower() == c.Name.ToLower())
						{
							if (c.IsPresent)
								throw new CmdLineException(String.Format("Error: multiple definition of '{0}'", a));
							else
							{	
								c.IsPresent = true;
								curVal = c;
								found = true;
								break;
							}	
						}
					}
					if (found)
						continue;
					else 
						throw new CmdLineException(String.Format("Error: unknown parameter '{0}'", a));
				}
				// Clearing curVal lets each switch bind only one value: in "-x a b", "a" belongs
				// to x and "b" throws as unbound. A switch with no value keeps a null Value.
				if (curVal != null)
				{
					curVal.Value = arg;
					curVal = null;
				}	
				else 
					throw new CmdLineException(String.Format("Error: unbound value '{0}'", arg));
			}
		}
		
		/// <summary>
		/// An id that was never registered throws KeyNotFoundException from the dictionary, and the
		/// same holds for the two members below.
		/// </summary>
		public bool IsPresent(int cmd)
		{
			return _cmdLineParams[cmd].IsPresent;
		}

		public string GetStringValue(int cmd)
		{
			return _cmdLineParams[cmd].Value;
		}

		public CmdLineParameter this[int cmd]
		{
			get { return _cmdLineParams[cmd]; }
		}
		
		public void Dispose()
		{
		}
	}
	
	public class CmdLineException : System.Exception
	{
		public CmdLineException(String message, Exception innerException):base(message, innerException)
		{}

		public CmdLineException(String message):base(message)
		{}

		public CmdLineException():base()
		{}
	}

}
