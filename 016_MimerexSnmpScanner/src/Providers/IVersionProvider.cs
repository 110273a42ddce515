/*
 * Reports the executing assembly's version as a string through one method.
 */
namespace Mimerex.Snmp.Scanner.Providers
{
    public interface IVersionProvider
    {
        string GetExecutingAssemblyVersion();
    }
}
