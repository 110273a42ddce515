/*
 * Registers named switches under integer ids and parses an argument array into per-switch presence
 * flags and values. Callers register every switch with AddParam before calling Parse. Parse then
 * marks the registered parameter objects in place, which callers read through the indexer,
 * IsPresent or GetStringValue. Errors in the arguments come out as CmdLineException messages.
 */
using System;
using System.Collections.Generic;

namespace Mimerex
{
	public class CmdLine : IDisposable
	{
		public class CmdLineParameter
		{
			internal CmdLineParameter()
			{
			}

			public string Name = "";
			public bool IsPresent;
			public string Value;
		}


		public CmdLine()
		{
		}

		public void AddParam(string param, int cmd)
		{
			// Both the id and the name must be unique. Repeating either one throws
			// InvalidOperationException.
			foreach (KeyValuePair<int, CmdLineParameter> current in _cmdLineParams)
			{
				if (current.Key == cmd || current.Value.Name.CompareTo(param) == 0)
				{
					throw new InvalidOperationException();
				}
			}
			CmdLineParameter parameter = new CmdLineParameter();
			parameter.Name = param;
			_cmdLineParams.Add(cmd, parameter);
		}


		public void Parse(string[] cmdline)
		{
			CmdLineParameter param = null;
			foreach (string text in cmdline)
			{
				// A switch starts with '-' or '/' and its name is the rest of the text, matched
				// case-sensitively. An empty argument is treated as a value, and a lone "-" is an
				// unknown parameter.
				if (
					text.Length > 0
					&& (text[0] == '-' || text[0] == '/')
				)
				{
					bool flag = false;
					string text2 = text.Substring(1);
					foreach (CmdLineParameter current in _cmdLineParams.Values)
					{
						if (text2.CompareTo(current.Name) == 0)
						{
							// Parse marks the shared parameter objects, so a switch repeated in
							// the same argument array throws here.
							if (current.IsPresent)
							{
								throw new CmdLineException(string.Format("Error: multiple definition of '{0}'", text2));
							}
							current.IsPresent = true;
							param = current;
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						throw new CmdLineException(string.Format("Error: unknown parameter '{0}'", text2));
					}
				}
				else
				{
					// A value binds only to the switch just before it, and binding clears that
					// link. For example, "-input a.csv b.csv" throws an unbound-value error for
					// "b.csv".
					if (param == null)
					{
						throw new CmdLineException(string.Format("Error: unbound value '{0}'", text));
					}
					param.Value = text;
					param = null;
				}
			}
		}

		public bool IsPresent(int cmd)
		{
			return _cmdLineParams[cmd].IsPresent;
		}

		public string GetStringValue(int cmd)
		{
			return _cmdLineParams[cmd].Value;
		}


		Dictionary<int, CmdLineParameter> _cmdLineParams = new Dictionary<int, CmdLineParameter>();

		/// <summary>
		/// Throws KeyNotFoundException for an id that was never registered.
		/// </summary>
		public CmdLineParameter this[int cmd]
		{
			get
			{
				return _cmdLineParams[cmd];
			}
		}

		public void Dispose()
		{
		}
	}

	public class CmdLineException : Exception
	{
		public CmdLineException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public CmdLineException(string message) : base(message)
		{
		}

		public CmdLineException()
		{
		}
	}
}
