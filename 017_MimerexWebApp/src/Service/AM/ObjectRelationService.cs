/*
 * Turns relation data from the object relation repository into node and edge payloads for a link
 * diagram, and wraps reads and writes of relation types and relations around that repository.
 * GetRelations picks one of three repository queries by view type, then maps each vertex through
 * CreateVertex and each edge through RelationSetup, which builds its HTML label with
 * BuildDescription. Relation types are read through a cache entry keyed by a constant, which
 * InvalidateRelationTypesCache removes. The custom-field writes in CreateOrUpdateType and the
 * writes in CreateRelationWithCustomCols run inside a connection-scope transaction.
 */
using Mimerex.API.AM;
using Mimerex.API.Utils;
using System;
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure.Color;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using System.Linq;
using System.Net;
using System.Text;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.IdentityModel.Tokens;
using Azure;

namespace Mimerex.WebApp.Service.AM
{
    public class ObjectRelationService : IObjectRelationService
    {
        /// <summary>
        /// Shared cache key: GetRelationTypes fills this entry and InvalidateRelationTypesCache
        /// removes it, so both must use the same value.
        /// </summary>
        private const string RelationTypesCacheId = "ObjectRelationTypes";

        /// <summary>
        /// Public and created per service instance, so a caller can replace the repository by
        /// assigning this field.
        /// </summary>
        public IObjectRelationRepository objectRelationRepository = new ObjectRelationRepository();

        public IEnumerable<LinkDiagramGeneral> GetRelations(int rootObjectId, ObjectLinkDiagramModel.MapViewType viewType, string showRelationTypeIds = null, string diagramObjectIds = null, int? expandedObjectId = null, int? collapsedObjectId = null)
        {
            // Zero and negative ids are rejected before any repository query runs.
            if (rootObjectId <= 0)
                throw new ArgumentOutOfRangeException("Parameter rootObjectId must be greater than 0");

            IEnumerable<LinkDiagramObjectModel> vertices;
            IEnumerable<LinkDiagramLinkModel> edges;

            // Only the General view passes the filter, diagram and expand/collapse arguments on;
            // Affects and AffectedBy use just the root id, and any unlisted view type falls back
            // to General.
            switch (viewType)
            {
                case ObjectLinkDiagramModel.MapViewType.Affects:
                    (vertices, edges) = objectRelationRepository.GetAffectsRelations(rootObjectId);
                    break;
                case ObjectLinkDiagramModel.MapViewType.AffectedBy:
                    (vertices, edges) = objectRelationRepository.GetAffectedByRelations(rootObjectId);
                    break;
                case ObjectLinkDiagramModel.MapViewType.General:
                default:
                    (vertices, edges) = objectRelationRepository.GetRelations(rootObjectId, showRelationTypeIds, diagramObjectIds, expandedObjectId, collapsedObjectId);
                    break;
            }

            // All vertices are added before all edges, each tagged with the group name "nodes" or
            // "edges".
            var diagramResults = new List<LinkDiagramGeneral>();
            foreach (var vertex in vertices)
                diagramResults.Add(new LinkDiagramGeneral(CreateVertex(vertex), "nodes"));

            foreach (var edge in edges)
                diagramResults.Add(new LinkDiagramGeneral(RelationSetup(edge), "edges"));

            return diagramResults;
        }

        private LinkDiagramDataVertex CreateVertex(LinkDiagramObjectModel vertex)
        {
            // GetObjectsData builds its vertices through this same method, so a change here
            // affects both the full diagram and single-object lookups.
            LinkDiagramDataVertex createdVertex = new LinkDiagramDataVertex
            {
                id = vertex.ObjectId,
                description = vertex.ObjectName,
                expandable = vertex.Expandable,
                classId = vertex.ClassId,
                icon = UrlHelper.DefaultAction("Icon", "Object", new { id = vertex.IconId, cache = CacheParams.ObjectIcons.Value })
            };

            // Without a HealthId the health class and tooltip are left unset.
            if (vertex.HealthId.HasValue)
            {
                var health = new ObjectHealthViewModel(vertex.HealthId.Value, vertex.HealthTooltip);
                createdVertex.healthClass = health.IconClass;
                createdVertex.healthTooltip = health.Tooltip;
            }

            return createdVertex;
        }

        private LinkDiagramDataEdge RelationSetup(LinkDiagramLinkModel edge)
        {
            // GetRelations and GetDiagramLinkById both build edges here. A missing line colour
            // falls back to the default schema's dark secondary accent, and only directional edges
            // get a triangle arrowhead. Both "dashed" and "dotted" render with the dashed style
            // and differ only in pattern: "dotted" gives 0.2 on, 3.0 off, anything else 6.0 on,
            // 3.0 off. Any other style value, including null, is drawn solid.
            return new LinkDiagramDataEdge
            {
                edgeId = edge.EdgeId,
                description = BuildDescription(edge),
                source = edge.BeginObjectId,
                target = edge.EndObjectId,
                color = edge.LineColor ?? new DefaultColorSchema().SecondaryAccentColorDark1,
                targetArrowShape = edge.Directional ? "triangle" : "none",
                requiredAlert = edge.RequiredRelationFieldAlert,
                style = edge.LineStyle == "dashed" || edge.LineStyle == "dotted" ? "dashed" : "solid",
                stylePattern = edge.LineStyle == "dotted" ? new double[] { 0.2, 3.0 } : new double[] { 6.0, 3.0 },
            };
        }

        /// <summary>
        /// The relation name and each custom field are HTML-encoded, while the alert icon and the
        /// localized warning are inserted as raw markup. The details div opened here is closed at
        /// the end whatever blocks are added. Custom fields are sorted by key and joined with line
        /// breaks: fields {B: 2, A: 1} become "A: 1&lt;br&gt;B: 2".
        /// </summary>
        private string BuildDescription(LinkDiagramLinkModel edge)
        {
            var description = new StringBuilder($"<strong>{WebUtility.HtmlEncode($"{edge.RelationName}")}</strong>\r\n            <div class=\"link-diagram__edge__label__details\">");

            if (edge.RequiredRelationFieldAlert)
            {
                var result = "<div class=\"icon-ic_fluent_important_20_filled fabric-icon__red\"></div>";
                description.Append($"<hr>");
                description.Append($"{result}");
                description.Append($"{Localization.RequiredRelationFieldWarning}");
            }

            if (edge.CustomFields.Count != 0)
                description.Append($"<hr> {String.Join("<br>", edge.CustomFields.OrderBy(f => f.Key).Select(f => WebUtility.HtmlEncode($"{f.Key}: {f.Value}")))}");

            description.Append($"</div>");

            return description.ToString();
        }

        /// <summary>
        /// A single relation is mapped with the same edge setup used by GetRelations, so it matches
        /// edges already on the diagram.
        /// </summary>
        public LinkDiagramDataEdge GetDiagramLinkById(int relationId)
        {
            var diagramLink = objectRelationRepository.GetDiagramLinkById(relationId);
            return RelationSetup(diagramLink);
        }

        public IEnumerable<RelationTypesModel> GetRelationTypes()
        {
            // The repository method is passed as a delegate that the cache calls to fill the
            // entry, which is then kept for eight hours unless invalidated.
            return CacheUtil.GetOrCreateCachedItem(
                RelationTypesCacheId,
                objectRelationRepository.GetRelationTypes,
                TimeSpan.FromHours(8),
                CacheUtil.SpecialCacheFlags.None);
        }

        /// <summary>
        /// Invalidates the relation types cache. Call this method after creating, updating, or deleting relation types.
        /// </summary>
        public static void InvalidateRelationTypesCache()
        {
            CacheUtil.RemoveItem(RelationTypesCacheId);
        }

        public IEnumerable<RelationTypesDropdownModel> GetSeparateRelationTypes(string relationTypesToGet)
        {
            return objectRelationRepository.GetSeparateRelationTypes(relationTypesToGet);
        }

        public void SetUserRelationTypes(int personId, string relationTypes)
        {
            if (personId <= 0)
                throw new ArgumentOutOfRangeException("Parameter personId must be greater than 0");

            // Values that satisfy neither this pattern nor the empty check are ignored, leaving
            // the stored setting unchanged.
            var matchNumbers = new System.Text.RegularExpressions.Regex("[0-9]+(,[0-9]+)*");

            // if user choose default option in dropdown, relationTypes pass as empty string
            if (matchNumbers.IsMatch(relationTypes) || String.IsNullOrEmpty(relationTypes))
                CurrentUserSettings.ObjectRelationTypesShown.Value = relationTypes;
        }

        public void CreateOrUpdateType(NodeRelationType model, IEnumerable<NodeRelationTypeColumn> customFields)
        {
            if (model is null)
                throw new ArgumentNullException(nameof(model));

            // Non-directional types store the begin name as the end name too, so both ends of the
            // relation read the same.
            if (!model.Directional)
                model.EndName = model.BeginName;

            // An id of 0 marks a new type, and the id returned by CreateType is written back so
            // that the custom-field steps below use it.
            if (model.id == 0)
                model.id = (int)objectRelationRepository.CreateType(model);
            else
                objectRelationRepository.UpdateType(model);

            // A null collection leaves existing custom fields untouched, while an empty one
            // deletes them all. Deleting, inserting and recalculating required fields share one
            // transaction, but creating or updating the type itself happens before that
            // transaction begins.
            if (customFields != null)
            {
                using ScopeInfo scope = ConnectionScope.Get();
                scope.BeginTransaction();

                objectRelationRepository.DeleteTypeCustomFields(model.id);
                objectRelationRepository.InsertTypeCustomFields(customFields);
                objectRelationRepository.RecalcRequiredRelationFields(model.id, null);

                scope.CommitTransaction();
            }
        }

        public NodeRelationType GetTypeById(int id)
        {
            if (id <= 0)
                throw new ArgumentOutOfRangeException("Parameter id must be greater than 0");

            return objectRelationRepository.GetTypeById(id);
        }

        public IEnumerable<ObjectRelationTypeCustomField> GetCustomFields(int relationTypeId)
        {
            return objectRelationRepository.GetTypeCustomFields(relationTypeId);
        }

        public void DeleteType(int id)
        {
            var type = objectRelationRepository.GetTypeById(id);
            if (type is null)
                throw new InvalidOperationException($"Object relation type with ID {id} not found.");

            // Deletion is allowed only for types whose behaviour id is 1 and that the repository
            // reports as unused.
            if (type.NodeRelationTypeBehaviorId != 1 || objectRelationRepository.IsTypeUsed(id))
                throw new InvalidOperationException($"Object relation type with ID {id} cannot be deleted.");

            objectRelationRepository.DeleteType(type.id);
        }

        public NodeRelation GetById(int id)
        {
            if (id <= 0)
                throw new ArgumentOutOfRangeException("Parameter id must be greater than 0");

            return objectRelationRepository.GetById(id);
        }

        public IEnumerable<LinkDiagramDataVertex> GetObjectsData(int[] objectIds)
        {
            var objectData = objectRelationRepository.GetObjectsData(objectIds);

            var diagramResults = new List<LinkDiagramDataVertex>();
            foreach (var data in objectData)            
                diagramResults.Add(CreateVertex(data));            

            return diagramResults;
        }

        /// <summary>
        /// Relation creation and the custom column update share one transaction.
        /// </summary>
        public int CreateRelationWithCustomCols(EditRelationViewModel viewModel, int targetObjectId)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            scope.BeginTransaction();

            int relationId = ObjectRelation.Create(viewModel.SourceObject.Id.Value, targetObjectId, viewModel.RelationTypeId, PersonPrincipal.CurrentPersonId);
            
            if (viewModel.CustomCols != null)
            {
                // The new relation id is set on the custom columns before UpdateValues so that
                // their values are saved against this relation.
                viewModel.CustomCols.Id = relationId;
                viewModel.CustomCols.UpdateValues();
            }

            scope.CommitTransaction();

            return relationId;
        }

        public bool Copy(int fromId, IEnumerable<int> toIds, bool moveFromOrigin = false)
        {
            // The current person's id is passed with the copy, and moveFromOrigin is forwarded
            // unchanged.
            return ObjectRelation.Copy(fromId, toIds, PersonPrincipal.CurrentPersonId, moveFromOrigin);
        }
    }
}
