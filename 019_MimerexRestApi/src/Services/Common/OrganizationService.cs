/*
 * Creates, reads and patches organizations by passing each call to the organization repository
 * after this service's own checks. Writes first check the current person's global roles and then
 * the input, while reads hand the query parameters through unchanged. GetById reuses the list
 * query and keeps only its first result.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.API.Common.PersonRights;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.RestApi.Services.Common.Interfaces;
using Microsoft.AspNetCore.OData.Deltas;

namespace Mimerex.RestApi.Services.Common
{
	/// <summary>
	/// Organizations (accounts with their addresses and custom values) through the organization
	/// repository. Creating and changing one needs one of the roles the site's organization
	/// administration admits (administrator, settings manager, contact manager).
	/// </summary>
	public class OrganizationService : BaseService, IOrganizationService
	{
		private readonly IOrganizationRepository organizationRepository;
		private readonly IPersonRightsService apiPersonRightsService;

		public OrganizationService(IOrganizationRepository organizationRepository, IPersonRightsService apiPersonRightsService)
		{
			this.organizationRepository = organizationRepository;
			this.apiPersonRightsService = apiPersonRightsService;
		}

		public async Task<Organization> Create(Organization organization, CancellationToken cancellationToken)
		{
			// Rights are checked before the body, so a caller without them gets 403 even when the
			// organization is null or unnamed.
			CheckRightsToManageOrganizations("create");
			// A null organization, or a name that is empty or only white space, gives 400 before
			// the repository is called.
			if (string.IsNullOrWhiteSpace(organization?.Name))
			{
				throw new BadRequestException("Parameter 'Name' cannot be empty");
			}

			return await organizationRepository.Create(organization, cancellationToken);
		}

		/// <summary>
		/// Answers the entity of the first row the repository returns, or null when none match;
		/// which row comes first depends on the parameters given.
		/// </summary>
		public async Task<Organization> GetById(ODataQueryParams queryParams, CancellationToken cancellationToken)
		{
			var results = await organizationRepository.GetByParamsAsync(queryParams, cancellationToken);
			return results.Select(r => r.Result).FirstOrDefault();
		}

		public async Task<IEnumerable<QueryResult<Organization>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken)
		{
			return await organizationRepository.GetByParamsAsync(queryParams, cancellationToken);
		}

		/// <summary>
		/// The delta's changed properties and the key go to the repository as they are; no name
		/// check is made here, unlike Create.
		/// </summary>
		public async Task Update(Delta<Organization> org, int key)
		{
			// A null delta gives 400 before rights are checked, the reverse of the order Create
			// uses.
			if (org == null)
			{
				throw new BadRequestException();
			}

			CheckRightsToManageOrganizations("update");
			await organizationRepository.Update(org, key);
		}

		private void CheckRightsToManageOrganizations(string operation)
		{
			// The three roles are passed as one combined flag value; the operation word only
			// shapes the 403 message.
			if (!apiPersonRightsService.HaveGlobalRole(PersonPrincipal.CurrentPersonId, GlobalRoles.Administration | GlobalRoles.SDAdministration | GlobalRoles.ClassicEditor, true))
			{
				throw new ForbiddenException($"Insufficient permissions to {operation} organization.");
			}
		}
	}
}
