using System.Net.NetworkInformation;

namespace Mimerex.Snmp.Scanner.Services.Implementation
{
    /// <summary>
    /// Provides a new instance of <see cref="Ping"/> class.
    /// </summary>
    public class PingFactory : IPingFactory
    {
        /// <summary>
        /// Returns a new instance of <see cref="Ping"/>
        /// </summary>
        /// <returns>A new instance of <see cref="Ping"/></returns>
        public Ping Create()
        {
            // Ping is disposable, and each call returns a new instance that the caller must
            // dispose.
            return new Ping();
        }
    }
}
