/*
 * Ids of the asset scanners, 1 to 11; the default value 0 names no scanner.
 */
namespace Mimerex.API.AM.Model
{
    public enum ScannerId
    {
        MSIntune = 1,
        SNMP = 2,
        Jamf = 3,
        Lansweeper = 4,
        Zabbix = 5,
        Agent = 6,
        MSSccm = 7,
        CiscoMeraki = 8,
        TeamViewer = 9,
        Splashtop = 10,
        PRTG = 11,
    }
}
