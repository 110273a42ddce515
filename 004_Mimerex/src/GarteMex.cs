/*
 * Reads the database's version from the first row of tDb and compares it as a string with
 * CurrentGarteMex, returning false with a message on mismatch.
 */
using System;
using Microsoft.Data.SqlClient;

namespace Mimerex
{
    public class GarteMex
    {
        public const string CurrentGarteMex = "262";
        public const string CurrentMimerexVersion = "MIMEREX 26.2";

        public static bool CheckDbVersion(SqlConnection con, out string errMsg)
        {
            string dbVersion = "";

            using (SqlCommand cmd = new SqlCommand("SELECT * FROM tDb", con))
            {
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    rdr.Read();

                    // A NULL or non-int iDbVersion becomes 0 and then fails the comparison; the
                    // value 100 means the version is instead taken as text from the Version
                    // column.
                    int i = (int)((rdr["iDbVersion"] as int?) ?? 0);
                    if (i == 100)
                    {
                        dbVersion = rdr["Version"].ToString();
                    }
                    else
                    {
                        dbVersion = string.Format("{0}", i);
                    }
                }
            }

            // Exact string equality, so an iDbVersion of 262 formats to "262" and passes.
            if (dbVersion != CurrentGarteMex)
            {
                errMsg = string.Format("Error: Database is version {0}, program requires version {1}", dbVersion, CurrentGarteMex);
                return false;
            }

            errMsg = "";
            return true;
        }
    }
}
