/*
 * Serves SCIM user requests for one tenant, given at construction, by mapping them onto person
 * records: Utils.Person converts between Core2EnterpriseUser and tPerson and writes them, while
 * API.Common.Person reads them. A SCIM id is the person's numeric id. GetPerson turns an id into a
 * person and hides removed ones, and CheckPerson rejects a person bound to another tenant with
 * 404. Writes stamp the provider's tenant on the user before saving. Deletion only sets the
 * removal time, so later lookups by id treat the person as gone.
 */
namespace Mimerex.Scim.Providers
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Mimerex.Scim.Utils;
    using API.Common.Model.Database;

    /// <summary>
    /// SCIM users as the tenant's persons: created, read, replaced and patched through Utils.Person,
    /// found by userName or externalId, removed by marking the person removed. A person of another
    /// tenant is not found.
    /// </summary>
    public class UserProvider : ProviderBase
    {
        /// <summary>
        /// Tenant stamped on every created, replaced or patched user, and compared with a person's
        /// AzureAdTenantId or a queried user's TenantId.
        /// </summary>
        private readonly int TenantId;

        public UserProvider(int tenantId)
        {
            this.TenantId = tenantId;
        }

        /// <summary>
        /// Create requires a resource without an id and with both userName and externalId. The same
        /// resource instance is returned after Person.Create, carrying the tenant id set below.
        /// </summary>
        public override Task<Resource> CreateAsync(Resource resource, string correlationIdentifier)
        {
            if (resource.Identifier != null)
            {
                throw new HttpException((int)HttpStatusCode.BadRequest, "");
            }

            var user = resource as Core2EnterpriseUser;

            if (string.IsNullOrWhiteSpace(user.UserName) || string.IsNullOrWhiteSpace(user.ExternalIdentifier))
            {
                throw new HttpException((int)HttpStatusCode.BadRequest, "");
            }

            user.TenantId = this.TenantId;
            Person.Create(user);
            return Task.FromResult(resource);
        }

        public override Task DeleteAsync(IResourceIdentifier resourceIdentifier, string correlationIdentifier)
        {
            if (string.IsNullOrWhiteSpace(resourceIdentifier?.Identifier))
            {
                throw new HttpException((int)HttpStatusCode.BadRequest, "");
            }

            // GetPerson gives null for a non-numeric, unknown or already removed id. In that case
            // nothing is written and the call still succeeds, so repeating a delete is no error.
            var person = GetPerson(resourceIdentifier.Identifier);
            if (person != null)
            {
                // A person without AzureAdTenantId is treated as the tenant's own. Unlike
                // CheckPerson, this answers 403 rather than 404 for another tenant's person.
                if (person.AzureAdTenantId.HasValue && person.AzureAdTenantId.Value != this.TenantId)
                {
                    throw new HttpException((int)HttpStatusCode.Forbidden, "");
                }

                // Soft removal: the record stays, and GetPerson hides it from then on.
                person.dPersonRemoved = DateTime.UtcNow;
                API.Common.Person.Update(person);
            }

            return Task.CompletedTask;
        }

        public override Task<Resource[]> QueryAsync(IQueryParameters parameters, string correlationIdentifier)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (parameters.AlternateFilters == null)
            {
                throw new ArgumentException(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidParameters);
            }

            // SingleOrDefault throws when there is more than one filter, so only a query with a
            // single condition is served.
            var filter = parameters.AlternateFilters.SingleOrDefault();
            if (filter == null || string.IsNullOrWhiteSpace(filter.AttributePath) || string.IsNullOrWhiteSpace(filter.ComparisonValue))
            {
                throw new ArgumentException(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidParameters);
            }

            if (filter.FilterOperator != ComparisonOperator.Equals)
            {
                throw new NotSupportedException(SystemForCrossDomainIdentityManagementServiceResources.UnsupportedComparisonOperator);
            }

            tPerson person;
            // Attribute names are compared case-sensitively, so "username" falls into the
            // unsupported branch.
            if (filter.AttributePath.Equals("userName"))
            {
                person = API.Common.Person.GetByLogin(filter.ComparisonValue);
            }
            else if (filter.AttributePath.Equals("externalId"))
            {
                person = API.Common.Person.GetByAzureIdSidOrEmail(filter.ComparisonValue);
            }
            else
            {
                throw new NotSupportedException(SystemForCrossDomainIdentityManagementServiceResources.UnsupportedFilterAttributeUser);
            }

            // The result holds at most one user. The Where drops a missing person and a user of
            // another tenant, so those queries give an empty array rather than an error. A user
            // without a tenant id passes.
            var users = new[] { Person.ToCore2EnterpriseUser(person) }
                .Where(user => user != null && (user.TenantId == null || user.TenantId == this.TenantId));
            return Task.FromResult(users.Select(item => (Resource)item).ToArray());
        }

        public override Task<Resource> ReplaceAsync(Resource resource, string correlationIdentifier)
        {
            if (resource.Identifier == null)
            {
                throw new HttpException((int)HttpStatusCode.BadRequest, "");
            }

            var user = resource as Core2EnterpriseUser;
            // CheckPerson throws 404, before anything is written, when the id is non-numeric,
            // unknown, removed or of another tenant.
            CheckPerson(GetPerson(resource.Identifier));

            user.TenantId = this.TenantId;
            Person.Update(user);
            return Task.FromResult(resource);
        }

        public override Task<Resource> RetrieveAsync(IResourceRetrievalParameters parameters, string correlationIdentifier)
        {
            if (string.IsNullOrEmpty(parameters?.ResourceIdentifier?.Identifier))
            {
                throw new ArgumentNullException("parameters");
            }

            // A missing person skips the tenant check and goes straight to the conversion below.
            var person = GetPerson(parameters.ResourceIdentifier.Identifier);
            if (person != null)
            {
                CheckPerson(person);
            }

            return Task.FromResult((Resource)Person.ToCore2EnterpriseUser(person));
        }

        public override Task UpdateAsync(IPatch patch, string correlationIdentifier)
        {
            if (string.IsNullOrWhiteSpace(patch?.ResourceIdentifier?.Identifier))
            {
                throw new ArgumentException(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidPatch);
            }

            // Only PatchRequest2 operations can be applied. Any other patch type is refused with
            // its type name as the message.
            if (patch.PatchRequest is not PatchRequest2 request)
            {
                throw new NotSupportedException(patch.PatchRequest?.GetType().FullName);
            }

            var person = GetPerson(patch.ResourceIdentifier.Identifier);
            CheckPerson(person);

            // Custom columns are not loaded, so the update writes back only what the patch sets.
            var user = Person.ToCore2EnterpriseUser(person, loadPersonCustExtension: false);
            user.Apply(request);
            // Set after Apply, so any tenant id the patch set is overwritten with this provider's.
            user.TenantId = this.TenantId;
            Person.Update(user);
            return Task.CompletedTask;
        }

        /// <summary>The person of a SCIM id (the person's id), unless removed.</summary>
        private static tPerson GetPerson(string identifier)
        {
            // "42" looks up person 42. "abc" or "" fails to parse and gives null without a lookup.
            var person = int.TryParse(identifier, out var personId) ? API.Common.Person.GetById(personId) : null;
            return person?.dPersonRemoved == null ? person : null;
        }

        private void CheckPerson(tPerson person)
        {
            // A person that is not found, is removed (GetPerson gave null) or belongs to another
            // tenant all get the same 404, so the caller can't tell these cases apart.
            if (person == null || (person.AzureAdTenantId.HasValue && person.AzureAdTenantId.Value != this.TenantId))
            {
                throw new HttpException((int)HttpStatusCode.NotFound, "");
            }
        }
    }
}
