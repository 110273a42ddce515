/*
 * Abstract base that gives derived services a logger supplied through the constructor.
 */
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services
{
	public abstract class ServiceBase
	{
		protected readonly ILogger<ServiceBase> logger;

		protected ServiceBase(ILogger<ServiceBase> logger )
		{
			this.logger = logger;
		}
	}
}
