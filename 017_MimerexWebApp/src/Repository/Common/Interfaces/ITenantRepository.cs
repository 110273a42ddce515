/*
 * Declares creating an AzureAdTenant, which returns an int, and a lookup by Entra tenant id.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface ITenantRepository
{
	int Create(AzureAdTenant tenant);
	AzureAdTenant GetByEntraId(string entraTenantId);
}
