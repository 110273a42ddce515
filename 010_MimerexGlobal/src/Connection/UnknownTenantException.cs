/*
 * Raised by tenant lookups that find no match; its message names the missing domain or numeric id.
 */
using System;

namespace Mimerex.Global.Connection
{
	public class UnknownTenantException : Exception
	{
		public UnknownTenantException(string domain) 
			: base($"Unknown tenant for domain \"{domain}\"") { }

		public UnknownTenantException(int id)
			: base($"Unknown tenant for id \"{id}\"") { }
	}
}
