/*
 * Picks the locale ID for resource lookup by checking whether a .resx file for the requested
 * culture's two-letter language exists in a directory, and substitutes a mapped or neutral LCID
 * when it does not. It also reads the database's default language. The fallback map is built on
 * the first lookup and shared by all later calls.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.SqlClient;
using System.Globalization;

namespace Mimerex.PortalLibs
{
    public class Locale
    {
        /// <summary>
        /// Static and null until the first LocaleWithFallback call fills it, so every caller sees
        /// the same single mapping.
        /// </summary>
        private static Dictionary<int, int> _fallbackLocalMap;

        private static void LoadFallbackLocalMap()
        {
            _fallbackLocalMap = new Dictionary<int, int>();
            _fallbackLocalMap.Add(1051, 1029);//sk-SK -> cs-CZ
        }

        // pridany fallBackLocal - pokial neexistuje pozadovany lokal, tak je na zaklade mapy (_fallbackLocalMap) nahradeny jednym z podporovanych lokalov
        // pokial mapa neobsahuje pozadovany lokal, pouzije sa neutralny lokal
        public static int LocaleWithFallback(string globalResourcesPath, int requestedLCID)
        {
            return LocaleWithFallback(globalResourcesPath, requestedLCID, "GlobalResource.");
        }
        /// <summary>
        /// Example: LCID 1051 with base "GlobalResource." probes
        /// "&lt;dir&gt;/GlobalResource.sk.resx", and if that file is missing the map yields 1029.
        /// The mapped LCID is returned without checking that its own file exists, and any unmapped
        /// language with no file gets 0x7f.
        /// </summary>
        public static int LocaleWithFallback(string globalResourcesPath, int requestedLCID, string resourceFileNameBase)
        {
            int localLCID = requestedLCID;

            if (_fallbackLocalMap == null )
            {
                LoadFallbackLocalMap();
            }

            string path;
            // An LCID that .NET does not recognize makes this constructor throw
            // CultureNotFoundException before any file check.
            CultureInfo cultureInfo = new CultureInfo(requestedLCID);

            // English resolves to the base name plus "resx" with no language suffix, for example
            // "GlobalResource.resx", the default resource file.
            if (cultureInfo.TwoLetterISOLanguageName == "en")
            {
                path = System.IO.Path.Combine(globalResourcesPath, string.Format("{0}resx", resourceFileNameBase, cultureInfo.TwoLetterISOLanguageName));
            }
            else
            {
                path = System.IO.Path.Combine(globalResourcesPath, string.Format("{1}{0}.resx", cultureInfo.TwoLetterISOLanguageName, resourceFileNameBase));
            }
            if (!System.IO.File.Exists(path))//pokial neexistuje zvoleny jazyk, pouzij z mapy fallback, inak neutralny lokal
            {
                if (_fallbackLocalMap.ContainsKey(localLCID))
                {
                    localLCID = _fallbackLocalMap[localLCID];
                }
                else
                {
                    localLCID = 0x7f;//neutralna 
                }
            }

            return localLCID;            
        }

        /// <summary>
        /// Opens its own connection, so it needs no caller transaction; the ISNULL returns
        /// DefaultLanguageId from tProperty when that row exists, otherwise iDbLocaleId from tDb.
        /// </summary>
        public static int DatabaseLocale(string connectionString)
        {
            using (SqlConnection con = new(connectionString))
            {
                con.Open();
                using (SqlCommand cmd = new("SELECT ISNULL((SELECT iPropertyValue FROM tProperty WHERE sProperty = 'DefaultLanguageId'), (SELECT iDbLocaleId FROM tDb))", con))
                {
                    return (int)cmd.ExecuteScalar();
                }
            }
        }
    }
}
