/*
 * Registers named command-line switches under integer keys, then parses an argument array in which
 * each "-name" or "/name" marks a registered switch as present and the next bare argument becomes
 * its value. Callers must call AddParam for every switch before Parse, then read results by key
 * through the indexer, IsPresent or GetStringValue.
 */
using System;
using System.Collections.Generic;

namespace Mimerex.Hd
{
    #region class CmdLine

    public class CmdLine : IDisposable
    {
        Dictionary<int, CmdLineParametr> _cmdLineParams = new Dictionary<int, CmdLineParametr>();

        #region properties

        public CmdLineParametr this[int cmd]
        {
            get { return _cmdLineParams[cmd]; }
        }

        #endregion

        #region constructors

        public CmdLine()
        { }

        #endregion

        public void AddParam(string param, int cmd)
        {
            // Throws if either the key or the name is already registered, so each name maps to
            // exactly one key.
            foreach (KeyValuePair<int, CmdLineParametr> param_pair in _cmdLineParams)
                if (param_pair.Key == cmd || param_pair.Value.Name.CompareTo(param) == 0)
                    throw new InvalidOperationException();

            CmdLineParametr prm = new CmdLineParametr();
            prm.Name = param;
            _cmdLineParams.Add(cmd, prm);
        }

        public void Parse(string[] cmdline)
        {
            CmdLineParametr prm = null;

            foreach (string param in cmdline)
            {
                if (param[0] == '-' || param[0] == '/')
                {
                    bool bFound = false;
                    // The one-character prefix is stripped, so "-out" and "/out" both match the
                    // name "out".
                    string prmName = param.Substring(1);
                    foreach (CmdLineParametr p in _cmdLineParams.Values)
                        if (prmName.CompareTo(p.Name) == 0)
                        {
                            // A switch may appear only once; flags are never reset, so a second
                            // Parse on the same instance also reports earlier switches as repeats.
                            if (p.IsPresent)
                                throw new CmdLineException(string.Format("Error: multiple definition of '{0}'", prmName));
                            p.IsPresent = true;
                            prm = p;
                            bFound = true;
                            break;
                        }

                    if (!bFound)
                        throw new CmdLineException(string.Format("Error: unknown parameter '{0}'", prmName));
                }
                else
                {
                    // A value binds only to the switch directly before it, and prm is cleared
                    // after binding, so in "-a x y" the "y" throws as unbound.
                    if (prm == null)
                        throw new CmdLineException(string.Format("Error: unbound value '{0}'", param));
                    prm.Value = param;
                    prm = null;
                }
            }
        }

        public bool IsPresent(int cmd)
        {
            // Like the indexer, this throws KeyNotFoundException for a key never passed to
            // AddParam.
            return _cmdLineParams[cmd].IsPresent;
        }

        public string GetStringValue(int cmd)
        {
            return _cmdLineParams[cmd].Value;
        }

        public class CmdLineParametr
        {
            public bool IsPresent = false;
            public string Name = "";
            public string Value = "";

            internal CmdLineParametr() { }
        }

        public void Dispose()
        {
        }
    }

    #endregion
}
