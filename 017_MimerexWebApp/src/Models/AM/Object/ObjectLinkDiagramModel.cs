/*
 * Gathers what a relation diagram around one root object needs and serializes the diagram to JSON
 * for the view. The constructor reads the root's name and takes its health only when SD is
 * activated and a health id is present. In the general view it either saves the relation types the
 * user just chose or reads the saved choice. It then asks the relation service for the relations,
 * passing along the objects already on the diagram and any object to expand or collapse. The
 * classes below are the shapes of diagram data, links and relation types.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.Health;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.AM.Object;

public class ObjectLinkDiagramModel
{
    public int ObjectId { get; private set; } = 0;

    public string ObjectName { get; private set; }

    public int? ObjectHealth { get; private set; }

    public string ChoosenRelationTypes { get; set; }

    public IEnumerable<RelationTypesModel> RelationTypes { get; set; } = null;

    public string JsonDiagram { get; private set; }

    public bool Error { get; set; } = false;

    public int ViewType { get; set; } = 0;

    private IObjectService nodeService = new ObjectService();

    /// <summary>
    /// Leaves ObjectId at 0 and all diagram data null; only the full constructor fills them.
    /// </summary>
    public ObjectLinkDiagramModel()
    {
        this.Error = false;
    }

    public enum MapViewType
    {
        General,
        Affects,
        AffectedBy
    }

    public ObjectLinkDiagramModel(int rootObjectId, MapViewType viewType, ObjectHealthModel objectHealthModel,
        string showRelationTypes = null, string diagramObjects = null, int? expandedObjectId = null,
        int? collapsedObjectId = null)
    {
        this.ObjectId = rootObjectId;
        this.ObjectName = this.nodeService.GetNodeName(rootObjectId);
        if (ActivationHelper.IsSdActivated)
        {
            if (objectHealthModel != null)
            {
                if (objectHealthModel.HealthId != null)
                {
                    this.ObjectHealth = (int)objectHealthModel.HealthId;
                }
            }
        }

        this.Error = false;
        IObjectRelationService nodeRelationService = new ObjectRelationService();
        // Stored as the enum's number: General is 0, Affects 1 and AffectedBy 2.
        this.ViewType = (int)viewType;
        if (viewType == MapViewType.General)
        {
            this.RelationTypes = nodeRelationService.GetRelationTypes();
            // A non-empty selection is saved for the current person and used right away, while an
            // empty one is replaced by the saved setting. Outside the general view the argument
            // passes through unchanged, and RelationTypes and ChoosenRelationTypes stay null.
            if (!string.IsNullOrEmpty(showRelationTypes))
            {
                nodeRelationService.SetUserRelationTypes(PersonPrincipal.CurrentPersonId, showRelationTypes);
            }
            else
            {
                showRelationTypes = CurrentUserSettings.ObjectRelationTypesShown.Value;
            }

            this.ChoosenRelationTypes = showRelationTypes;
        }

        IEnumerable<LinkDiagramGeneral> radialLayoutData =
            nodeRelationService.GetRelations(rootObjectId, viewType, showRelationTypes, diagramObjects, expandedObjectId,
                collapsedObjectId);
        // The serializer writes the runtime type of each data object, so vertex and edge fields
        // appear in the JSON even though the field is typed as the base class.
        this.JsonDiagram = JsonConvert.SerializeObject(radialLayoutData);
    }
}

/// <summary>
/// Serialized directly, so under default serializer settings its public field names, data and
/// group, become the JSON keys.
/// </summary>
public class LinkDiagramGeneral
{
    public LinkDiagramData data;
    public string group;

    public LinkDiagramGeneral(LinkDiagramData data, string group)
    {
        this.data = data;
        this.group = group;
    }
}

public class LinkDiagramData
{
    public string description;
}

/// <summary>
/// Data for vertex
/// </summary>
public class LinkDiagramDataVertex : LinkDiagramData
{
    public string id;
    public string icon;
    public string classId;
    public bool? expandable;
    public string healthClass;
    public string healthTooltip;
}

/// <summary>
/// Edge payload; source and target are ints, while vertex ids are strings.
/// </summary>
public class LinkDiagramDataEdge : LinkDiagramData
{
    public string edgeId;
    public int source;
    public int target;
    public string color;
    public string targetArrowShape;
    public string style;
    public double[] stylePattern;
    public bool requiredAlert;
}

/// <summary>
/// Model for object part of diagram - vertex.
/// </summary>
public class LinkDiagramObjectModel
{
    public string ObjectId { get; set; }
    public string ObjectName { get; set; }
    public int IconId { get; set; }
    public string ClassId { get; set; }

    public bool? Expandable { get; set; }

    public int? HealthId { get; set; }
    public string HealthTooltip { get; set; }
}

public class LinkDiagramLinkModel
{
    public int BeginObjectId { get; set; } = 0;
    public int EndObjectId { get; set; } = 0;
    public string EdgeId { get; set; }
    public string RelationName { get; set; }
    public string LineStyle { get; set; }
    public string LineColor { get; set; }
    public bool Directional { get; set; } = false;

    public Dictionary<string, string> CustomFields { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Set true when some required field not set.
    /// </summary>
    public bool RequiredRelationFieldAlert { get; set; } = false;

    public int TypeId { get; set; } = 0;
}

public class RelationTypesModel
{
    public int RelationId { get; set; }
    public string RelationName { get; set; }
    public string LineStyle { get; set; }
    public string LineColor { get; set; }
    public int NodeRelationTypeBehaviorId { get; set; }
}

public class RelationTypesDropdownModel
{
    public string RelationName { get; set; }
    public int RelationTypeId { get; set; }
}
