/*
 * Narrows the rule grid to rules that relate to a node's class. It reuses the parent's SELECT and
 * WHERE, adds a LEFT JOIN to mappings between them, and then appends class filters and a GROUP BY.
 * WrapQuery puts a @classId declaration, taken from @nodeId, in front of the wrapped query.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Admin.ObjectRules
{
    [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager")]
    public class ObjectRulesTemplateGrid : ObjectRulesGrid
    {
        /// <summary>
        /// Hides the base constant, and the constructors pass it on, so this grid's state is saved
        /// under its own profile.
        /// </summary>
        public new const string PROFILE_NAME = "Admin\\ObjectRulesTemplateGrid";

        public ObjectRulesTemplateGrid() : base(PROFILE_NAME, 0)
        {
        }

        public ObjectRulesTemplateGrid(int templateId = 0) : base(PROFILE_NAME, templateId)
        {
        }

        public ObjectRulesTemplateGrid(Dictionary<string, string> additionalData) : this(additionalData.ContainsKey("NodeId") ? int.Parse(additionalData["NodeId"]) : 0)
        {
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["NodeId"] = NodeId.ToString();
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_ObjectRulesTemplate_StateString;
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            return model == null ? new ObjectRulesTemplateSelectResponse(this) : new ObjectRulesTemplateSelectResponse(model, this);
        }

        public class ObjectRulesTemplateSelectResponse : ObjectRulesSelectResponse
        {
            public ObjectRulesTemplateSelectResponse(ObjectRulesGrid grid) : base(grid)
            {
            }

            public ObjectRulesTemplateSelectResponse(CallbackModel model, ObjectRulesGrid grid) : base(model, grid)
            {
            }

            protected override void WrapQuery()
            {
                base.WrapQuery();
                // Prepended after base wrapping so it heads the final batch. An unknown node
                // leaves @classId NULL, so only the all-objects and all-types conditions can
                // match.
                _query = "declare @classId int = (select tn.lintClassId from tblNode tn where tn.intNodeId = @nodeId) " + _query;
            }

            protected override void FormatQuery()
            {
                FormatQuerySelect();
                // The join must come before FormatQueryWhere appends WHERE.
                _query += @"
LEFT JOIN ObjectRuleMapping obrm ON obrm.ObjectRuleId = obr.id";
                FormatQueryWhere();
                // Removed is filtered here because a positive NodeId makes the base WHERE skip it.
                // The GROUP BY lists every obr column the select uses, which collapses the
                // duplicate rows the mapping join creates into one row per rule.
                _query += @"
and (obrm.FromAllObjects = 1
    OR obrm.FromObjectTypeId = @classId
    OR obrm.ObjectsOfAllTypes = 1
    OR obrm.ObjectsOfTypeId = @classId
    OR obr.ToObjectTypeId = @classId)
    AND obr.Removed IS NULL
GROUP BY obr.id, obr.Name, obr.[Order], obr.Description, obr.Condition, obr.IsEnabled, obr.ToObjectTypeId, obr.ToObjectId, obr.Error, obr.MimerexModuleId";
            }
        }
    }
}
