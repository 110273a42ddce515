/*
 * Builds relation diagram data for a root object, manages relation types and their custom fields,
 * and reads, creates and copies relations.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.Admin;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IObjectRelationService
    {
        /// <summary>
        /// Only the root id and view type are required. Relation type ids and diagram object ids
        /// arrive as strings, and the expanded and collapsed object ids are nullable. All four
        /// default to null.
        /// </summary>
        IEnumerable<LinkDiagramGeneral> GetRelations(int rootObjectId, ObjectLinkDiagramModel.MapViewType viewType, string showRelationTypeIds = null, string diagramObjectIds = null, int? expandedObjectId = null, int? collapsedObjectId = null);

        IEnumerable<RelationTypesModel> GetRelationTypes();

        IEnumerable<RelationTypesDropdownModel> GetSeparateRelationTypes(string relationTypesToGet);

        /// <summary>
        /// Relation types for a person are passed as one string, the same form
        /// GetSeparateRelationTypes takes.
        /// </summary>
        void SetUserRelationTypes(int personId, string relationTypes);

        /// <summary>
        /// Takes the relation type together with its custom column definitions, so both are written
        /// in one call.
        /// </summary>
        void CreateOrUpdateType(NodeRelationType model, IEnumerable<NodeRelationTypeColumn> customFields);

        NodeRelationType GetTypeById(int id);

        void DeleteType(int id);

        NodeRelation GetById(int id);

        LinkDiagramDataEdge GetDiagramLinkById(int relationId);

        IEnumerable<LinkDiagramDataVertex> GetObjectsData(int[] objectIds);

        IEnumerable<ObjectRelationTypeCustomField> GetCustomFields(int relationTypeId);

        /// <summary>
        /// Takes the target object id apart from the view model and returns an int.
        /// </summary>
        int CreateRelationWithCustomCols(EditRelationViewModel viewModel, int targetObjectId);

        /// <summary>
        /// Copies from one id to many, and moveFromOrigin defaults to false. The bool return
        /// reports the outcome.
        /// </summary>
        bool Copy(int fromId, IEnumerable<int> toIds, bool moveFromOrigin = false);
    }
}
