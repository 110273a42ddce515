/*
 * Reads the schema version from the first row of tDb and compares it with the version this program
 * requires, returning false with an error message on mismatch.
 */
using Microsoft.Data.SqlClient;

namespace Mimerex;

public class GarteMex
{
  public const string CurrentGarteMex = "264"; // 26.4 
  public const string CurrentMimerexVersion = "MIMEREX 26.4";

  static public bool CheckDbVersion(SqlConnection con, out string errMsg)
  {
    string dbVersion = "";

    using (SqlCommand cmd = new("SELECT * FROM tDb", con))
    {
      using (SqlDataReader r = cmd.ExecuteReader())
      {
        r.Read();

        // A null or non-int value becomes 0, which then fails the comparison.
        int iDbVersion = r["iDbVersion"] as int? ?? 0;
        // Version 100 means the text Version column holds the real value, such as "264".
        if (iDbVersion == 100)
        {
          dbVersion = r["Version"].ToString();
        }
        else
        {
          dbVersion = string.Format("{0}", iDbVersion);
        }
      }
    }

    if (dbVersion != CurrentGarteMex)
    {
      errMsg = string.Format("Error: Database is version {0}, program requires version {1}", dbVersion, CurrentGarteMex);
      return false;
    }
    errMsg = "";
    return true;
  }
}
