// Class CmdLine - helps parsing command line parameters.
//
// USAGE
//
// 1. Create an instance of the CmdLine class.
// 2. Register parameters with AddParam() method.
// 3. Parse command line with Parse() method.
// 4. Use IsPresent() and GetStringValue() methods and indexer[] to access command line parameters.
//
// FEATURES AND LIMITATIONS
//
// + Supports only one way - starting with a '-' or '/'.
// + Returns a string of the parameter value when the parameter is present, null otherwise.
using System.Collections.Generic;

namespace Mimerex.Service.Utils
{
    public class CmdLine : IDisposable
    {
        /// <summary>
        /// Registered parameters keyed by the caller's command id; AddParam keeps each id and each
        /// name unique.
        /// </summary>
        private Dictionary<int, CmdLineParameter> _cmdLineParams = new Dictionary<int, CmdLineParameter>();

        public CmdLine()
        {
        }

        /// <summary>
        /// Throws InvalidOperationException when either the id or the name is already registered.
        /// Names are compared with CompareTo, which is case-sensitive, so "v" and "V" count as
        /// different parameters.
        /// </summary>
        public void AddParam(string param, int cmd)
        {
            foreach (KeyValuePair<int, CmdLineParameter> entry in _cmdLineParams)
            {
                if (entry.Key == cmd || entry.Value.Name.CompareTo(param) == 0)
                    throw new System.InvalidOperationException();
            }
            CmdLineParameter cmdParam = new CmdLineParameter();
            cmdParam.Name = param;
            _cmdLineParams.Add(cmd, cmdParam);
        }

        public void Parse(string[] cmdline)
        {
            // Holds the switch still waiting for its value. It holds at most one switch, and
            // taking a value clears it.
            CmdLineParameter mode = null;

            foreach (string commandline in cmdline)
            {
                if (commandline.Length > 0)
                {
                    // Any argument starting with '-' or '/' is taken as a switch, so a value such
                    // as "-5" is reported as an unknown parameter.
                    if (commandline[0] == '-' || commandline[0] == '/')
                    {
                        bool found = false;
                        string param = commandline.Substring(1);
                        foreach (CmdLineParameter cmdLineParam in _cmdLineParams.Values)
                        {
                            if (param.CompareTo(cmdLineParam.Name) == 0)
                            {
                                // Parse never resets IsPresent, so a second Parse on the same
                                // instance treats a switch seen in both calls as repeated.
                                if (cmdLineParam.IsPresent)
                                    throw new CmdLineException(string.Format("Error: multiple definition of '{0}'",param));
                                cmdLineParam.IsPresent = true;
                                mode = cmdLineParam;
                                found = true;
                                break;
                            }
                        }
                        // The newest switch replaces the waiting one, so a switch directly
                        // followed by another switch keeps a null Value.
                        if (found == true)
                            continue;
                        // not found
                        throw new CmdLineException(string.Format("Error: unknown parameter '{0}'", param));
                    }
                }
                // Not switch
                if (mode != null)
                {
                    // For {"-f", "a.txt", "-v"}, f gets the Value "a.txt" and v is present with a
                    // null Value. A further plain argument after "a.txt" throws as unbound. An
                    // empty argument also reaches this point and becomes the value "".
                    mode.Value = commandline;
                    mode = null;
                }
                else
                    // unbound value
                    throw new CmdLineException(string.Format("Error: unbound value '{0}'", commandline));
            }
        }

        /// <summary>
        /// An id that was never registered throws KeyNotFoundException from the dictionary, as it
        /// does in GetStringValue and the indexer.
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
            get
            {
                return _cmdLineParams[cmd];
            }
        }

        public void Dispose()
        {
        }

        public class CmdLineParameter
        {
            public string Name = "";
            public bool IsPresent = false;
            public string Value = null;
            /// <summary>
            /// The internal constructor means only code in this assembly, such as AddParam, can
            /// create parameters.
            /// </summary>
            internal CmdLineParameter()
            {
            }
        }
    }

    public class CmdLineException : Exception
    {
        public CmdLineException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public CmdLineException(string message) :  base(message)
        {
        }
        public CmdLineException() 
        {
        }

    }
}
