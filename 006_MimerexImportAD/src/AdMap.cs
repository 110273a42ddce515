/*
 * Maps an AD class name to its key attribute, kind id and class id, with all three maps filled by
 * one Db.LoadAdMap call the first time any getter finds its map unloaded. The maps are loaded once
 * for the process, so later database changes are not seen.
 */
using System;
using System.Collections.Generic;

namespace Mimerex.ImportAD
{
    class AdMap
    {
        static Dictionary<string, string> MapKeyAdClass2AdAttr;
        static Dictionary<string, int> MapKeyAdClass2KindId;
        static Dictionary<string, int> MapKeyAdClass2ClassId;

        static void Load()
        {
            Db.LoadAdMap(out MapKeyAdClass2AdAttr, out MapKeyAdClass2ClassId, out MapKeyAdClass2KindId);
        }

        public static string GetKeyAttr(string adClass)
        {
            if (MapKeyAdClass2AdAttr == null)
                Load();
            if (MapKeyAdClass2AdAttr.ContainsKey(adClass))
                return MapKeyAdClass2AdAttr[adClass];
            // An unmapped class is an error here and in GetKeyClassId, whereas GetKeyKindId
            // answers -1.
            throw new Exception(string.Format("AdMap: no key AD attribute for AdClass: {0}", adClass));
        }

        public static int GetKeyKindId(string adClass)
        {
            if (MapKeyAdClass2KindId == null)
                Load();
            if (MapKeyAdClass2KindId.ContainsKey(adClass))
                return MapKeyAdClass2KindId[adClass];
            return -1;
        }

        public static int GetKeyClassId(string adClass)
        {
            if (MapKeyAdClass2ClassId == null)
                Load();
            if (MapKeyAdClass2ClassId.ContainsKey(adClass))
                return MapKeyAdClass2ClassId[adClass];
            throw new Exception(string.Format("AdMap: no key class for AdClass: {0}", adClass));
        }
    }
}
