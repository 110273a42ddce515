/*
 * Reads, creates and removes links between asset objects, stored as object relations. GetById lets
 * three global roles through and checks node read rights for everyone else. Create validates the
 * link type and its mandatory custom fields, orients the relation by which of the type's names was
 * sent, then creates it and writes its custom values in one transaction. Delete checks that the
 * object exists and that the link touches it, then removes the link.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Exceptions;
using static Mimerex.API.AM.Model.ObjectRight;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.RestApi.Resources;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Services.AM;

public class ObjectLinkService : BaseService, IObjectLinkService
{
    private IObjectLinkRepository objectLinkRepository;
    private Mimerex.API.AM.Repository.Interfaces.IObjectRepository objectRepository;
    private IObjectRelationRepository objectRelationRepository;
    private IColumnRepository columnRepository;

    public ObjectLinkService(IObjectLinkRepository objectLinkRepository, Mimerex.API.AM.Repository.Interfaces.IObjectRepository objectRepository, IObjectRelationRepository objectRelationRepository, IColumnRepository columnRepository)
    {
        this.objectLinkRepository = objectLinkRepository;
        this.objectRepository = objectRepository;
        this.objectRelationRepository = objectRelationRepository;
        this.columnRepository = columnRepository;
    }

    public async Task<IEnumerable<QueryResult<ObjectLink>>> GetById(int objectId)
    {
        if (!PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, Enums.GlobalRole.AssetManagementAdministrator) 
            && !PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, Enums.GlobalRole.SelfService) 
            && !PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, Enums.GlobalRole.SelfServiceApprover))
        {
            // A missing node id is passed as 0.
            if (!ObjectRight.CanNodePersonRead(PersonPrincipal.CurrentPersonNodeId ?? 0, PersonPrincipal.CurrentPersonId, objectId))
            {
                throw new ForbiddenException();
            }
        }

        var links = await objectLinkRepository.GetById(objectId);

        return links;
    }

    public void Create(int objectId, ObjectLink objectLink)
    {
        // The transaction opens before validation, so any throw below disposes the scope without
        // committing.
        using (var scope = MimerexContext.GetConnectionScope())
        {
            scope.BeginTransaction();

            if (objectLink == null)
            {
                throw new BadRequestException("Missing link data.");
            }

            // A null Type is looked up as an empty string; a name that is not found gives
            // BadRequestException.
            var linkType = objectLinkRepository.GetByName(objectLink.Type ?? "") ?? throw new BadRequestException($"Object link type {objectLink.Type} was not found.");

            // Worklog-behavior relation types are refused for manual creation.
            if (linkType.NodeRelationTypeBehaviorId == (int)ObjectRelationBehavior.Worklog)
            {
                throw new BadRequestException($"Link type {objectLink.Type} cannot be created manually.");
            }

            CheckMandatoryFields(linkType, objectLink);

            int objectAId, objectBId;

            // If the sent name is the type's BeginName, the object in the path becomes A and the
            // linked object becomes B; sending the EndName swaps them. If both names are equal,
            // the begin branch wins.
            if (linkType.BeginName == objectLink.Type)
            {
                objectAId = objectId;
                objectBId = objectLink.ObjectId;
            }
            else if (linkType.EndName == objectLink.Type)
            {
                objectAId = objectLink.ObjectId;
                objectBId = objectId;
            }
            else
            {
                throw new InvalidOperationException("Unknown link type");
            }

            var objectA = objectRepository.GetById(objectAId);
            var objectB = objectRepository.GetById(objectBId);

            if (objectA == null || objectB == null)
            {
                throw new NotFoundException();
            }

            var objectRelationId = API.AM.ObjectRelation.Create(objectAId, objectBId, linkType.id, PersonPrincipal.CurrentPersonId, 0);

            SetCustomItems(objectRelationId, objectLink);

            scope.CommitTransaction();
        }
    }

    /// <summary>
    /// Checks, if mandatory fileds have assigned values
    /// Throws when the validation fails
    /// </summary>
    private void CheckMandatoryFields(NodeRelationType linkType, ObjectLink objectLink)
    {
        // A field counts as filled when a custom item has exactly its sColumn as key and a
        // non-empty string value; for example, mandatory A and B with only A filled throws with
        // "B".
        var mandatoryFields = objectRelationRepository.GetMandatoryFieldsForType(linkType.id);
        if (mandatoryFields == null || !mandatoryFields.Any())
        {
            return;
        }

        // Gives a link sent without custom items an empty wrapper, so the check reports every
        // mandatory field as missing.
        objectLink.CustomItems ??= new Models.SD.CustomItemWrapper();
        var missingMandatoryFields = mandatoryFields.Where(mc => !objectLink.CustomItems.CustomItems.Any(cv => cv.Key == mc.sColumn && !string.IsNullOrEmpty(cv.Value?.ToString())));

        if (missingMandatoryFields.Any())
        {
            var strFields = string.Join(", ", missingMandatoryFields.Select(mc => mc.sColumn));
            throw new ObjectRelationMissingMandatoryFieldsException(string.Format(Localization.MissingMandatoryFields, strFields));
        }
    }

    /// <summary>
    /// Writes the link's custom values into the NodeRelationCust table for the new relation id;
    /// nothing is written when CustomItems is null.
    /// </summary>
    private void SetCustomItems(int objectRelationId, ObjectLink objectLink)
    {
        if (objectLink.CustomItems == null)
        {
            return;
        }

        var args = new CustomColumnsModel()
        {
            EntityId = objectRelationId,
            CustomTableName = "NodeRelationCust",
            ColumnValues = objectLink.CustomItems.ToColumnValues(columnRepository, "NodeRelationCust", PersonPrincipal.CurrentPersonLocaleOrDefault)
        };

        API.Common.CustomColumn.UpdateValues(args);
    }

    /// <summary>
    /// The object must exist, and a link that is found must have the object at one of its two ends.
    /// </summary>
    public void Delete(int objectId, int linkId)
    {
        //Since this method is not async, executing sync methods is ok
        var objectA = objectRepository.GetById(objectId);
        if (objectA == null)
        {
            throw new NotFoundException();
        }

        var link = objectRelationRepository.GetById(linkId);
        // A link id with no record passes this check and goes straight to ObjectRelation.Remove.
        if (link != null && link.BeginNodeId != objectId && link.EndNodeId != objectId)
        {
            throw new NotFoundException();
        }

        API.AM.ObjectRelation.Remove(linkId, PersonPrincipal.CurrentPersonId);
    }

}
