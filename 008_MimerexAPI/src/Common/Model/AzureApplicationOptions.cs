/*
 * Holds an Azure application id and tenant id as settable options.
 */
namespace Mimerex.API.Common.Model
{
	public class AzureApplicationOptions
	{
		public string ApplicationId { get; set; }
		public string TenantId { get; set; }
	}
}
