/*
 * Plain row of the AzureAdTenant table, filled by Tenant.GetAzureTenants.
 */
namespace Mimerex.Global.Connection
{
	public class AzureAdTenant
	{
		public int id { get; set; }
		public string AzureTenantId { get; set; }
	}
}
