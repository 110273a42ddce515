/*
 * Data-access contract for relations between objects and for their relation types. Three queries
 * return a pair of sequences, objects and links, for a link diagram rooted at one object.
 * GetRelations returns all relations filtered by type, and the other two return only the affects
 * or the affected-by direction. The remaining members manage relation types, their custom fields
 * and required-field recalculation, and look up single relations or links by id.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.ViewModels.Admin;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IObjectRelationRepository
    {
        (IEnumerable<LinkDiagramObjectModel> objectModels, IEnumerable<LinkDiagramLinkModel> linkModels) GetRelations(int rootObjectId, string showRelationTypeIds, string diagramObjectIds = null, int? expandedObjectId = null, int? collapsedObjectId = null);
        (IEnumerable<LinkDiagramObjectModel> objectModels, IEnumerable<LinkDiagramLinkModel> linkModels) GetAffectsRelations(int rootObjectId);
        (IEnumerable<LinkDiagramObjectModel> objectModels, IEnumerable<LinkDiagramLinkModel> linkModels) GetAffectedByRelations(int rootObjectId);
        IEnumerable<RelationTypesModel> GetRelationTypes();
        /// <summary>
        /// Type ids come in as a single string here, as with showRelationTypeIds in GetRelations.
        /// </summary>
        IEnumerable<RelationTypesDropdownModel> GetSeparateRelationTypes(string relationTypesToGet);
        NodeRelationType GetTypeById(int id);
        LinkDiagramLinkModel GetDiagramLinkById(int id);
        long CreateType(NodeRelationType model);
        void UpdateType(NodeRelationType model);
        bool IsTypeUsed(int id);
        void DeleteType(int typeId);
        NodeRelation GetById(int id);
        IEnumerable<LinkDiagramObjectModel> GetObjectsData(int[] objectIds);
        void DeleteTypeCustomFields(int relationTypeId);
        void InsertTypeCustomFields(IEnumerable<NodeRelationTypeColumn> customFields);
        IEnumerable<ObjectRelationTypeCustomField> GetTypeCustomFields(int? relationTypeId = null);
        void RecalcRequiredRelationFields(int? nodeRelationType, int? nodeRelationId);
        IEnumerable<NodeRelation> GetRelationsByNodeId(int nodeId);
    }
}
