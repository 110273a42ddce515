/*
 * Exception holding a dictionary of exceptions keyed by integer; it passes no message to the base
 * Exception.
 */
using System;
using System.Collections.Generic;

namespace Mimerex.Global.Connection
{
    public class InvalidTenantConfigurationException : Exception
	{
		public IDictionary<int, Exception> TenantExceptions;

		public InvalidTenantConfigurationException(IDictionary<int, Exception> tenantExceptions)
		{
			TenantExceptions = tenantExceptions;
		}
	}
}
