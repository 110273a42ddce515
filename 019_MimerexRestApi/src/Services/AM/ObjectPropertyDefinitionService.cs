/*
 * Serves property definitions. List and single-item queries go straight to the definition
 * repository. A value-suggestion request first resolves the person, checks global roles and
 * per-kind edit rights, and loads the kind record; only then does it ask the repository for
 * matches. The kind record both confirms the requested ID and supplies the kind code, and that
 * code decides whether the rights checks can block the request.
 */
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.RestApi.Services.Common;

namespace Mimerex.RestApi.Services.AM
{
    public class ObjectPropertyDefinitionService : BaseService, IObjectPropertyDefinitionService
    {
        private readonly IObjectPropertyDefinitionRepository objectPropertyDefinitionRepository;

        private readonly ICurrentPersonService currentPersonService;

        private readonly IPersonRightsService personRightsService;

        private readonly IObjectPropertyRightRepository objectPropertyRightRepository;

        private readonly IObjectPropertyKindRepository objectPropertyKindRepository;

        public ObjectPropertyDefinitionService(IObjectPropertyDefinitionRepository objectPropertyDefinitionRepository, ICurrentPersonService currentPersonService, IPersonRightsService personRightsService, IObjectPropertyRightRepository objectPropertyRightRepository, IObjectPropertyKindRepository objectPropertyKindRepository)
        {
            this.objectPropertyDefinitionRepository = objectPropertyDefinitionRepository;
            this.currentPersonService = currentPersonService;
            this.personRightsService = personRightsService;
            this.objectPropertyRightRepository = objectPropertyRightRepository;
            this.objectPropertyKindRepository = objectPropertyKindRepository;
        }

        public async Task<IEnumerable<QueryResult<ObjectPropertyDefinition>>> GetByParamsAsync(IQueryParams prms, CancellationToken cancellationToken)
        {
            IEnumerable<QueryResult<ObjectPropertyDefinition>> result = await this.objectPropertyDefinitionRepository.GetByParamsAsync(prms, cancellationToken);
            return result;
        }

        /// <summary>
        /// Runs the same parameterised query as the list method and keeps only the first row's
        /// Result. A null or empty result set yields null, so callers must treat null as not found.
        /// </summary>
        public async Task<ObjectPropertyDefinition> GetByIdAsync(IQueryParams prms, CancellationToken cancellationToken)
        {
            IEnumerable<QueryResult<ObjectPropertyDefinition>> result = await this.objectPropertyDefinitionRepository.GetByParamsAsync(prms, cancellationToken);
            return (result == null || !result.Any()) ? null : result.FirstOrDefault()?.Result;
        }

        /// <summary>
        /// When personId is omitted, the current person's ID is used, so the role and edit-right
        /// checks below always have a value to test.
        /// </summary>
        public async Task<IEnumerable<ObjectPropertySuggestion>> SuggestValues(int kindId, string query, int? classId, CancellationToken cancellationToken, int? personId = null)
        {
            if (!personId.HasValue)
            {
                personId = this.currentPersonService.Get().iPersonId;
            }

            // Limiting applies to every positive kindId. For zero or negative IDs it applies only
            // when the person holds neither of the two global roles tested here. Example: kindId 5
            // forces limiting even for an administrator.
            bool FORCE_SUGGESTION_LIMITING = kindId > 0 || (!this.personRightsService.HaveGlobalRole(personId!.Value, RoleBehavior.BehaviorId.WithRight_AssetManagementAdministrator) && !this.personRightsService.HaveGlobalRole(personId.Value, (Mimerex.API.Common.PersonRights.GlobalRoles)8388864));
            bool PERSON_CAN_EDIT_ALL = this.personRightsService.HaveGlobalRole(personId!.Value, (Mimerex.API.Common.PersonRights.GlobalRoles)8405248);
            // Both edit flags are computed before the kind is loaded. Only their combination
            // matters below, so holding one without the other does not lift the restriction.
            bool PERSON_CAN_EDIT = this.objectPropertyRightRepository.CanModifyPropertyDefinition(kindId, personId!.Value);
            tblKind kind = this.objectPropertyKindRepository.GetByKindId(kindId);
            // A missing kind throws NotFoundException, and a record whose ID differs from the
            // requested one throws ArgumentException. Either way the repository never receives a
            // kind other than the one asked for.
            if (kind == null)
            {
                throw new NotFoundException($"Property definition with ID {kindId} not found.");
            }
            else if (kind.intKindId != kindId)
            {
                throw new ArgumentException($"Property definition ID mismatch: expected {kindId}, got {kind.intKindId}.");
            }

            if (FORCE_SUGGESTION_LIMITING)
            {
                // Under limiting, the four listed kind codes stay open to anyone. Any other code
                // needs both the global edit role and the per-kind modify right, or
                // ForbiddenException is thrown. A null intKindCode casts to a null KindCode, which
                // matches none of the four, so it needs both rights.
                API.AM.Model.Kind.KindCode? kindCode = (API.AM.Model.Kind.KindCode?)kind.intKindCode;
                if (kindCode != API.AM.Model.Kind.KindCode.Users &&
                    kindCode != API.AM.Model.Kind.KindCode.Departments &&
                    kindCode != API.AM.Model.Kind.KindCode.Locations &&
                    kindCode != API.AM.Model.Kind.KindCode.Corporations &&
                    !(PERSON_CAN_EDIT_ALL && PERSON_CAN_EDIT))
                {
                    throw new ForbiddenException($"Access to property definition with ID {kindId} is forbidden.");
                }
            }

            // The loaded kind record, not the raw ID, goes to the repository together with the
            // query text and the optional class filter.
            IEnumerable<ObjectPropertySuggestion> ret = await this.objectPropertyDefinitionRepository.SuggestValues(kind, query, classId, cancellationToken);
            return ret;
        }
    }
}
