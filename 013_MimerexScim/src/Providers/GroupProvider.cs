/*
 * Implements SCIM group create, delete, query, replace, retrieve and patch over the role store,
 * scoped to the tenant id given at construction. Each operation turns a SCIM identifier into a
 * role, using either the external object id or the "g"-prefixed role id as chosen by
 * Scim_UseOldGroupIdentifiers, and checks the role's tenant before acting on it. Conversions
 * between roles and Core2Group objects, and membership diffs, go through the Utils Role class.
 * Replace and patch run the role update and the membership changes inside one transaction on the
 * connection scope, and commit only after both steps succeed.
 */
namespace Mimerex.Scim.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Mimerex.Scim.Providers;
    using Mimerex.Scim.Utils;
    using API.Common.Model.Database;
    using Context;
    using Context.DB;
    using Newtonsoft.Json;

    public class GroupProvider : ProviderBase
    {
        /// <summary>
        /// Tenant that scopes every operation: roles carrying another tenant id are rejected or
        /// filtered out, while roles with no tenant id stay visible to all tenants.
        /// </summary>
        private readonly int TenantId;

        public GroupProvider(int tenantId)
        {
            this.TenantId = tenantId;
        }

        public override Task<Resource> CreateAsync(Resource resource, string correlationIdentifier)
        {
            // A create request must not carry an identifier, because the identifier is assigned
            // below from the new role.
            if (resource.Identifier != null)
            {
                throw new HttpException((int)HttpStatusCode.BadRequest, "");
            }

            var core2group = resource as Core2Group;

            if (string.IsNullOrWhiteSpace(core2group.DisplayName))
            {
                throw new HttpException((int)HttpStatusCode.BadRequest, "");
            }

            var existingRole = API.Common.Role.GetByName(core2group.DisplayName);
            // The duplicate check is per tenant, so a role with the same name under another
            // tenant, or with no tenant id, does not block creation.
            if (existingRole != null && existingRole.AzureAdTenantId == this.TenantId)
            {
                throw new DuplicateException($"Group with name {core2group.DisplayName} already exists.");
            }

            var roleId = API.Common.Role.Create(core2group.DisplayName, null, core2group.ExternalIdentifier, this.TenantId);
            // With an empty original list, every requested member counts as an addition, and a
            // null member list is treated as empty.
            Role.UpdateMembers(roleId, Enumerable.Empty<Member>(), core2group.Members ?? Enumerable.Empty<Member>());

            // In the older mode the returned identifier is the external id from the request;
            // otherwise it is the new role id, so role 17 becomes "g17".
            resource.Identifier = API.Common.DbProperty.Scim_UseOldGroupIdentifiers
                ? resource.ExternalIdentifier
                : Role.ToRoleString(roleId);
            return Task.FromResult(resource);
        }

        public override Task DeleteAsync(IResourceIdentifier resourceIdentifier, string correlationIdentifier)
        {

            if (string.IsNullOrWhiteSpace(resourceIdentifier?.Identifier))
            {
                throw new HttpException((int)HttpStatusCode.BadRequest, "");
            }

            var role = API.Common.DbProperty.Scim_UseOldGroupIdentifiers
                ? API.Common.Role.GetByAzureObjectId(resourceIdentifier.Identifier)
                : API.Common.Role.GetById(Role.FromRoleString(resourceIdentifier.Identifier));

            // A missing role is not an error, so repeated deletes of the same identifier succeed.
            // In the newer mode an identifier that does not parse raises the ArgumentException
            // from FromRoleString.
            if (role != null)
            {
                // Any tenant can delete a role that has no tenant id, while a role owned by
                // another tenant gives 403.
                if (role.AzureAdTenantId.HasValue && role.AzureAdTenantId.Value != this.TenantId)
                {
                    throw new HttpException((int)HttpStatusCode.Forbidden, "");
                }

                API.Common.Role.Delete(role.iRoleId);
            }

            return Task.CompletedTask;
            
        }

        public override Task<Resource[]> QueryAsync(IQueryParameters parameters, string correlationIdentifier)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (string.IsNullOrWhiteSpace(correlationIdentifier))
            {
                throw new ArgumentNullException("correlationIdentifier");
            }

            if (parameters.AlternateFilters == null)
            {
                throw new ArgumentException(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidParameters);
            }

            if (string.IsNullOrWhiteSpace(parameters.SchemaIdentifier))
            {
                throw new ArgumentException(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidParameters);
            }

            // SingleOrDefault accepts at most one filter and throws if there are more; with no
            // filter, all groups are listed.
            var filter = parameters.AlternateFilters.SingleOrDefault(); // Getting users from a group will be done using this method. We still have to support it.
            
            IEnumerable<Core2Group> groups = Enumerable.Empty<Core2Group>();
            var includeMembers = true;
            // Excluding the "members" attribute, in any letter case, skips the member lookups in
            // ToCore2Group.
            if (parameters?.ExcludedAttributePaths?.Any(excludedAttributes =>
                    excludedAttributes.Equals("members", StringComparison.OrdinalIgnoreCase)) == true)
            {
                includeMembers = false;
            }

            // Get all groups
            if (filter == null)
            {
                // This query runs lazily and is only materialised by ToArray at the end. Roles
                // that convert to null are dropped, and only roles of this tenant or with no
                // tenant are kept.
                groups = API.Common.Role.GetAll().Select(r => Role.ToCore2Group(r, includeMembers)).Where(group => group != null && (group.TenantId == null || group.TenantId == this.TenantId));
            }
            else
            {
                if (string.IsNullOrWhiteSpace(filter.AttributePath))
                {
                    throw new ArgumentException(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidParameters);
                }

                if (string.IsNullOrWhiteSpace(filter.ComparisonValue))
                {
                    throw new ArgumentException(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidParameters);
                }

                if (filter.FilterOperator != ComparisonOperator.Equals)
                {
                    throw new NotSupportedException(SystemForCrossDomainIdentityManagementServiceResources.UnsupportedComparisonOperator);
                }

                // Get group by displayName
                if (filter.AttributePath.Equals("displayName"))
                {
                    // The displayName check above is an ordinal, case-sensitive match. GetByName
                    // yields at most one role, and a missing role converts to null and is filtered
                    // out, so the result is empty.
                    groups = new Core2Group[] { Role.ToCore2Group(API.Common.Role.GetByName(parameters.AlternateFilters.Single().ComparisonValue), includeMembers) }.Where(group => group != null && (group.TenantId == null || group.TenantId == this.TenantId));
                }
                else
                {
                    // displayName is the only supported filter attribute.
                    throw new NotSupportedException(SystemForCrossDomainIdentityManagementServiceResources.UnsupportedFilterAttributeGroup);
                }
            }

            return Task.FromResult(groups.Select(item => (Resource)item).ToArray());
        }

        public override Task<Resource> ReplaceAsync(Resource resource, string correlationIdentifier)
        {
            if (resource.Identifier == null)
            {
                throw new HttpException((int)HttpStatusCode.BadRequest, "");
            }

            var core2group = resource as Core2Group;
            // The tenant is set on the incoming group before ToMimerexRole copies it into the
            // stored role.
            core2group.TenantId = this.TenantId;

            if (string.IsNullOrWhiteSpace(core2group.DisplayName))
            {
                throw new HttpException((int)HttpStatusCode.BadRequest, "");
            }

            var role = API.Common.DbProperty.Scim_UseOldGroupIdentifiers
                ? API.Common.Role.GetByAzureObjectId(resource.Identifier)
                : API.Common.Role.GetById(Role.FromRoleString(resource.Identifier));

            if (role == null)
            {
                throw new HttpException((int)HttpStatusCode.NotFound, "");
            }

            // Replace cannot rename a group: a display name that differs from the stored one,
            // compared case-sensitively, gives 409.
            if (role.sRole != core2group.DisplayName)
            {
                throw new HttpException((int)HttpStatusCode.Conflict, "");
            }

            if (role.AzureAdTenantId.HasValue)
            {
                if (role.AzureAdTenantId.Value != this.TenantId)
                {
                    throw new HttpException((int)HttpStatusCode.Forbidden, "");
                }
            }

            // The current members are captured before the update so that UpdateMembers can diff
            // them against the requested member list.
            var origGroup = Role.ToCore2Group(role, true);
            var updatedRole = Role.ToMimerexRole(core2group);
            // For transaction
            var conn = MimerexContext.GetConnectionScope();
            // If any step throws, CommitTransaction is skipped and the connection scope is still
            // disposed in finally.
            try
            {
                conn.BeginTransaction();
                API.Common.Role.Update(updatedRole);
                // Handle member updates - direction member, role and member roles (group in group)
                Role.UpdateMembers(role.iRoleId, origGroup.Members, core2group.Members);
                conn.CommitTransaction();
                return Task.FromResult(resource);
            }
            finally
            {
                conn?.Dispose();
            }

        }

        public override Task<Resource> RetrieveAsync(IResourceRetrievalParameters parameters, string correlationIdentifier)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (string.IsNullOrWhiteSpace(correlationIdentifier))
            {
                throw new ArgumentNullException("correlationIdentifier");
            }

            if (string.IsNullOrEmpty(parameters?.ResourceIdentifier?.Identifier))
            {
                throw new ArgumentNullException("parameters");
            }

            var includeMembers = true;
            if (parameters?.ExcludedAttributePaths?.Any(excludedAttributes =>
                    excludedAttributes.Equals("members", StringComparison.OrdinalIgnoreCase)) == true)
            {
                includeMembers = false;
            }

            Resource result = null;
            tRole role = null;
            // An identifier that FromRoleString cannot parse, such as "gx", counts as not found
            // and yields a null result instead of an error.
            try
            {
                role = API.Common.DbProperty.Scim_UseOldGroupIdentifiers
                    ? API.Common.Role.GetByAzureObjectId(parameters.ResourceIdentifier.Identifier)
                    : API.Common.Role.GetById(Role.FromRoleString(parameters.ResourceIdentifier.Identifier));
            }
            catch (ArgumentException)
            {
                // Ignore parsing errors
            }
            

            if (role != null)
            {
                // A role of another tenant is reported as 404, the same as a missing role.
                if (role.AzureAdTenantId.HasValue && role.AzureAdTenantId.Value != this.TenantId)
                {
                    throw new HttpException((int)HttpStatusCode.NotFound, "");
                }

                result = Role.ToCore2Group(role, includeMembers);

            }

            // The task carries null when no role matched.
            return Task.FromResult(result);
        }

        public override Task UpdateAsync(IPatch patch, string correlationIdentifier)
        {
            if (patch == null)
            {
                throw new ArgumentNullException("patch");
            }

            if (patch.ResourceIdentifier == null)
            {
                throw new ArgumentException(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidPatch);
            }

            if (string.IsNullOrWhiteSpace(patch.ResourceIdentifier.Identifier))
            {
                throw new ArgumentException(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidPatch);
            }

            if (patch.PatchRequest == null)
            {
                throw new ArgumentException(SystemForCrossDomainIdentityManagementServiceResources.ExceptionInvalidPatch);
            }

            // Only PatchRequest2 is handled; other request types are rejected with the patch's
            // type name.
            var request = patch.PatchRequest as PatchRequest2;

            if (request == null)
            {
                throw new NotSupportedException(patch.GetType().FullName);
            }

            // Load the role
            var role = API.Common.DbProperty.Scim_UseOldGroupIdentifiers
                ? API.Common.Role.GetByAzureObjectId(patch.ResourceIdentifier.Identifier)
                : API.Common.Role.GetById(Role.FromRoleString(patch.ResourceIdentifier.Identifier));

            if (role == null)
            {
                throw new HttpException((int)HttpStatusCode.NotFound, "");
            }

            // Check if the role is available (note: it should already from the meta provider)
            if (role.AzureAdTenantId.HasValue)
            {
                // Roles of other tenants look missing. A role with no tenant is claimed for this
                // tenant, but that change is stored only if the role update below runs.
                if (role.AzureAdTenantId.Value != this.TenantId)
                {
                    throw new HttpException((int)HttpStatusCode.NotFound, "");
                }
            }
            else
            {
                // Add tenant id
                role.AzureAdTenantId = this.TenantId;
            }

            // The description patch returns the string in the format [ "Description test"] 
            // Apply() doesn't work well with it, so we solve it manually
            var descriptionPatch = request.Operations.FirstOrDefault(o => o.Path?.AttributePath == "description"); // There should only be one, since Entra doesn't send multiple even if you do multiple changes at once.
            if (descriptionPatch != null && descriptionPatch.Value != null)
            {
                // The value is JSON text, so deserialising it to a string strips the quoting.
                // sDesc is set before conversion so the description flows into core2group and into
                // any role update.
                role.sDesc = JsonConvert.DeserializeObject<string>(descriptionPatch.Value);
            }

            // Members are loaded so the patch applies against the current list, and origMembers
            // keeps a snapshot of that list for the diff.
            var core2group = Role.ToCore2Group(role, true);

            // For members update
            List<Member> origMembers = core2group.Members.ToList();

            // core2group.Members is read after this call to get the patched member list.
            ProtocolExtensions.Apply(core2group, request);

            // Although update sometimes contains both replace and add, only the replace is 'redirected' to Replace() 
            // => we need to check this anyways (without the replace, the 'members' form of the patch contains only add, for example)
            var conn = MimerexContext.GetConnectionScope();

            try
            {
                conn.BeginTransaction();
                // Role fields are written only when some operation targets something other than
                // members, including operations with no path; a members-only patch changes just
                // membership.
                if (request.Operations.Any(o => o.Path?.AttributePath != "members"))
                {
                    role = Role.ToMimerexRole(core2group);
                    API.Common.Role.Update(role);
                }

                // ToMimerexRole reloads the stored role by the group's identifier, so role.iRoleId
                // still names the patched role in both branches.
                Role.UpdateMembers(role.iRoleId, origMembers, core2group.Members.ToList());
                conn.CommitTransaction();
                return Task.CompletedTask;
            }
            finally
            {
                conn?.Dispose();
            }
        }

        /// <summary>
        /// Builds a new Group type scheme on every read, with externalId, displayName and
        /// description attributes. Each attribute goes through AddAttributeCustom so its
        /// initialisation hooks run before it is added.
        /// </summary>
        public override IReadOnlyCollection<TypeScheme> Schema
        {
            get
            {
                var groupSchemeDefinition = new TypeScheme()
                {
                    Identifier = "urn:ietf:params:scim:schemas:core:2.0:Group",
                    Name = "Group"
                };

                // externalId is read-only and globally unique.
                groupSchemeDefinition.AddAttributeCustom(new AttributeScheme()
                {
                    Name = "externalId",
                    DataType = AttributeDataType.@string,
                    Plural = false,
                    Description = "Azure Active Directory object ID.",
                    CaseExact = false,
                    Mutability = Mutability.readOnly,
                    Returned = Returned.@default,
                    Uniqueness = Uniqueness.@global,
                });

                groupSchemeDefinition.AddAttributeCustom(new AttributeScheme()
                {
                    Name = "displayName",
                    DataType = AttributeDataType.@string,
                    Plural = false,
                    CaseExact = false,
                    Mutability = Mutability.readWrite,
                    Returned = Returned.@default,
                    Uniqueness = Uniqueness.none,
                    Required = true,
                });

                groupSchemeDefinition.AddAttributeCustom(new AttributeScheme()
                {
                    Name = "description",
                    DataType = AttributeDataType.@string,
                    Plural = false,
                    CaseExact = false,
                    Mutability = Mutability.readWrite,
                    Returned = Returned.@default,
                    Uniqueness = Uniqueness.none,
                    Required = false,
                });


                return new List<TypeScheme>()
                {
                    groupSchemeDefinition,
                };
            }
        }
    }
}
