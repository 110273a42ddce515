using Mimerex.API.AM.Model;
using System.Collections.Generic;

namespace Mimerex.Service.Models.Intune
{
    internal static class ObjectWbemProcess
    {
        internal class WbemProp
        {
            public string Class { get; set; }
            public string Name { get; set; }

            public WbemProp(string txtclass, string txtname)
            {
                Class = txtclass;
                Name = txtname;
            }
        }

        /// <summary>
        /// Returns null when the kind has no WBEM alias.
        /// </summary>
        internal static WbemProp GetWbemEquivalentNameAndClass(int kindCode)
        {
            WbemProp ret = null;
            KindToWbemMap.TryGetValue(kindCode, out ret);
            return ret;
        }


        // Kinds that are aliased to intune and wbem at the same time.
        // This dictionary stores wbem name of such kinds.
        private static Dictionary<int, WbemProp> KindToWbemMap = new()
        {
            { (int)Kind.KindCode.BIOSSerialNumber, new WbemProp("BIOS", "SerialNumber") },

        };

        

    }
}
