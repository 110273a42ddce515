/*
 * Serves object property definitions: plain queries go straight to the definition repository, and
 * a single lookup returns the first result of that same query. Value suggestions first settle
 * which person is asking, then load the property kind and confirm it exists and carries the
 * requested id. Only after that is the rights check applied, and the loaded kind, not the raw id,
 * is handed to the repository's suggestion query.
 */
using Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Service;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM;
using Mimerex.RestApi.Services.Common.Implementation;
using System.Threading;

namespace Mimerex.RestApi.Services.AM.Implementation;

public class ObjectPropertyDefinitionService(IObjectPropertyDefinitionRepository objectPropertyDefinitionRepository, ICurrentPersonService currentPersonService, IPersonRightsService personRightsService, IObjectPropertyRightRepository objectPropertyRightRepository, IObjectPropertyKindRepository objectPropertyKindRepository) : BaseService, IObjectPropertyDefinitionService
{
    private readonly IObjectPropertyDefinitionRepository objectPropertyDefinitionRepository = objectPropertyDefinitionRepository;
    private readonly ICurrentPersonService currentPersonService = currentPersonService;
    private readonly IPersonRightsService personRightsService = personRightsService;
    private readonly IObjectPropertyRightRepository objectPropertyRightRepository = objectPropertyRightRepository;
    private readonly IObjectPropertyKindRepository objectPropertyKindRepository = objectPropertyKindRepository;

    public async Task<IEnumerable<QueryResult<ObjectPropertyDefinition>>> GetByParamsAsync(IQueryParams prms, CancellationToken cancellationToken)
    {
        var res = await objectPropertyDefinitionRepository.GetByParamsAsync(prms, cancellationToken);
        return res;
    }

    public async Task<ObjectPropertyDefinition> GetByIdAsync(IQueryParams prms, CancellationToken cancellationToken)
    {
        var res = await objectPropertyDefinitionRepository.GetByParamsAsync(prms, cancellationToken);

        // A null or empty result gives null rather than an exception, so callers must handle a
        // missing definition themselves.
        if (res == null || !res.Any())
            return null;

        // Only the first entry is used; if that entry is itself null, the null-conditional also
        // yields null.
        return res.FirstOrDefault()?.Result;
    }


    public async Task<IEnumerable<ObjectPropertySuggestion>> SuggestValues(int kindId, string query, int? classId, CancellationToken cancellationToken, int? personId = null)
    {
        // With no explicit person, the current person is used, and every rights call below then
        // runs against that id.
        personId ??= currentPersonService.Get().iPersonId;
        // A positive kindId is checked unless the caller holds the reader or enumerator
        // global role.
        var needCheckRights = kindId > 0 &&
            !personRightsService.HaveGlobalRole(personId.Value, RoleBehavior.BehaviorId.ObjectPropertyReader, true) &&
            !personRightsService.HaveGlobalRole(personId.Value, GlobalRoles.OPEnumerator, true);
        // Both this role and the per-kind right below are evaluated on every call, before the kind
        // lookup, but only the rights check further down reads them.
        var haveModifyPropertyRole = personRightsService.HaveGlobalRole(personId.Value, GlobalRoles.ObjectPropertyRights_ModifyProperties, true);
        var havePropertyRight = objectPropertyRightRepository.CanModifyPropertyDefinition(kindId, personId.Value);

        // The lookup comes before the rights check, so an unknown id gives NotFound even to a
        // caller who would otherwise be forbidden.
        var propertyDefinition = objectPropertyKindRepository.GetByKindId(kindId);
        if (propertyDefinition == null)
            throw new NotFoundException($"Property definition with ID {kindId} not found.");
        if (propertyDefinition.intKindId != kindId)
            throw new ArgumentException($"Property definition ID mismatch: expected {kindId}, got {propertyDefinition.intKindId}.");

        if (needCheckRights)
        {
            // Type, group, change-log and enum kinds pass without further rights; any other kind
            // needs both the modify-properties role and the per-kind right. For example, a caller
            // with the role but no right on a kind outside those four codes gets Forbidden.
            var propertyKindCode = (KindCode?)propertyDefinition.intKindCode;
            if (propertyKindCode != KindCode.SWK_TYPE &&
                propertyKindCode != KindCode.SWK_OPGROUP &&
                propertyKindCode != KindCode.SWK_OPCHANGELOG &&
                propertyKindCode != KindCode.SWK_OPENUM &&
                !(haveModifyPropertyRole && havePropertyRight))
                throw new ForbiddenException($"Access to property definition with ID {kindId} is forbidden.");
        }

        var res = await objectPropertyDefinitionRepository.SuggestValues(propertyDefinition, query, classId, cancellationToken);

        return res;
    }

}
