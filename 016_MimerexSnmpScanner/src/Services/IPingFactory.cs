/*
 * Supplies disposable System.Net.NetworkInformation.Ping objects through one Create method.
 */
using System.Net.NetworkInformation;

namespace Mimerex.Snmp.Scanner.Services
{
    public interface IPingFactory
    {
        Ping Create();
    }
}
