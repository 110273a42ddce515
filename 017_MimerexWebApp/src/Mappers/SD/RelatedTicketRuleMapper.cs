/*
 * Converts ticket relation rules between the admin view model and the stored entity, in both
 * directions. Each public wrapper first calls a Mapperly-generated private method that copies the
 * plain fields. It then fills in what that method ignores: the relation composite id, split and
 * joined through TicketRelationService, and the requester mode. The view offers two requester
 * modes, while the entity stores four. Going to the entity, the chosen column picks among the
 * three column-based modes, and requester ids that don't belong to the final mode are cleared.
 * Going to the view, MapRequesterModeToView merges those three back into one, and the wrapper puts
 * the fixed column id back.
 */
using System.Diagnostics.CodeAnalysis;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.ViewModels.Admin.Process;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.SD
{
    [Mapper(
        AllowNullPropertyAssignment = false,
        IgnoreObsoleteMembersStrategy = IgnoreObsoleteMembersStrategy.Both,
        UseDeepCloning = false,
        EnumMappingStrategy = EnumMappingStrategy.ByName,
        EnumMappingIgnoreCase = false
    )]
    internal static partial class RelatedTicketRuleMapper
    {
        // ////////////
        // RelatedTicketRuleViewModel → RelatedTicketRule
        // ////////////

        [MapperIgnoreSource(nameof(RelatedTicketRuleViewModel.RelationCompositeId))]
        [MapperIgnoreSource(nameof(RelatedTicketRuleViewModel.requesterMode))]
        [MapProperty(nameof(RelatedTicketRuleViewModel.Id), nameof(RelatedTicketRule.id))]
        [MapProperty(nameof(RelatedTicketRuleViewModel.TicketStateId), nameof(RelatedTicketRule.TicketStateId))]
        [MapProperty(nameof(RelatedTicketRuleViewModel.TicketDescriptionTemplate), nameof(RelatedTicketRule.TicketDescriptionTemplate))]
        [MapProperty(nameof(RelatedTicketRuleViewModel.TicketTemplateId), nameof(RelatedTicketRule.TicketTemplateId))]
        [MapProperty(nameof(RelatedTicketRuleViewModel.TicketNameTemplate), nameof(RelatedTicketRule.TicketNameTemplate))]
        [MapProperty(nameof(RelatedTicketRuleViewModel.RequesterColumnId), nameof(RelatedTicketRule.RequesterColumnId))]
        [MapProperty(nameof(RelatedTicketRuleViewModel.RequesterPersonId), nameof(RelatedTicketRule.RequesterPersonId))]
        [MapProperty(nameof(RelatedTicketRuleViewModel.SqlCondition), nameof(RelatedTicketRule.SqlCondition))]
        [UserMapping(Default = false)]
        private static partial RelatedTicketRule? MapToRelatedTicketRule(this RelatedTicketRuleViewModel? source);
        public static RelatedTicketRule? ToRelatedTicketRule(this RelatedTicketRuleViewModel? source)
        {
            // The generated method skips RelationCompositeId and requesterMode, so the entity's
            // relation type, direction and requester mode are all set by the steps below.
            var result = MapToRelatedTicketRule(source);
            // The composite id carries both the relation type and a side; only side 1 sets
            // InDirection to true, and any other side sets it to false.
            result.TicketRelationTypeId = Mimerex.WebApp.Service.SD.Ticket.TicketRelationService.GetTypeIdFromCompositeId(source!.RelationCompositeId);
            result.InDirection = Mimerex.WebApp.Service.SD.Ticket.TicketRelationService.GetSideFromCompositeId(source.RelationCompositeId) == 1;

            switch (source.requesterMode)
            {
                case RelatedTicketRuleViewModel.RequesterModeForView.SourceRequestField:
                    // In this mode RequesterColumnId must have a value, or the Value access
                    // throws; the column is loaded so its table and column name can be checked.
                    var column = tColumn.GetById(source.RequesterColumnId!.Value, false);
                    // Choosing tHdTicket.liHdTicketUserPersonId is stored as the ContactPerson
                    // mode and not as a column reference; the cleanup after the switch then drops
                    // RequesterColumnId.
                    if (column.sTable == nameof(TableEnum.tHdTicket) && column.sColumn == "liHdTicketUserPersonId")
                    {
                        result.RelatedTicketRuleRequesterModeId = (byte)RelatedTicketRuleRequesterModeEnum.ContactPerson;
                        break;
                    }
                    if (column.sTable == nameof(TableEnum.tHdTicket) && column.sColumn == "liHdTicketSolverPersonId")
                    {
                        result.RelatedTicketRuleRequesterModeId = (byte)RelatedTicketRuleRequesterModeEnum.SolverPerson;
                        break;
                    }
                    // Any other column is kept as a column reference under AnyPersonField.
                    result.RelatedTicketRuleRequesterModeId = (byte)RelatedTicketRuleRequesterModeEnum.AnyPersonField;
                    break;
                case RelatedTicketRuleViewModel.RequesterModeForView.SpecificRequester:
                    result.RelatedTicketRuleRequesterModeId = (byte)RelatedTicketRuleRequesterModeEnum.SpecificRequester;
                    break;
                default:
                    // Only the two view modes are accepted; any other value stops the mapping with
                    // an exception.
                    throw new InvalidOperationException("Unknown value for requesterMode");
            };
            // Each mode keeps only its own id. ContactPerson and SolverPerson keep neither id,
            // AnyPersonField keeps only RequesterColumnId, and SpecificRequester keeps only
            // RequesterPersonId.
            if (result.RelatedTicketRuleRequesterModeId != (byte)RelatedTicketRuleRequesterModeEnum.AnyPersonField)
            {
                result.RequesterColumnId = null;
            }
            if (result.RelatedTicketRuleRequesterModeId != (byte)RelatedTicketRuleRequesterModeEnum.SpecificRequester)
            {
                result.RequesterPersonId = null;
            }
            return result;
        }

        // ////////////
        // RelatedTicketRule → RelatedTicketRuleViewModel
        // ////////////

        [MapperIgnoreTarget(nameof(RelatedTicketRuleViewModel.RelationCompositeId))]
        [UserMapping(Default = false)]
        [MapProperty(nameof(RelatedTicketRule.id), nameof(RelatedTicketRuleViewModel.Id))]
        [MapProperty(nameof(RelatedTicketRule.TicketStateId), nameof(RelatedTicketRuleViewModel.TicketStateId))]
        [MapProperty(nameof(RelatedTicketRule.TicketDescriptionTemplate), nameof(RelatedTicketRuleViewModel.TicketDescriptionTemplate))]
        [MapProperty(nameof(RelatedTicketRule.TicketTemplateId), nameof(RelatedTicketRuleViewModel.TicketTemplateId))]
        [MapProperty(nameof(RelatedTicketRule.TicketNameTemplate), nameof(RelatedTicketRuleViewModel.TicketNameTemplate))]
        [MapProperty(nameof(RelatedTicketRule.RelatedTicketRuleRequesterModeId), nameof(RelatedTicketRuleViewModel.requesterMode), Use = nameof(MapRequesterModeToView))]
        [MapProperty(nameof(RelatedTicketRule.RequesterPersonId), nameof(RelatedTicketRuleViewModel.RequesterPersonId))]
        [MapProperty(nameof(RelatedTicketRule.RequesterColumnId), nameof(RelatedTicketRuleViewModel.RequesterColumnId))]
        [MapProperty(nameof(RelatedTicketRule.SqlCondition), nameof(RelatedTicketRuleViewModel.SqlCondition))]
        private static partial RelatedTicketRuleViewModel? MapToRelatedTicketRuleViewModel(this RelatedTicketRule? source);
        public static RelatedTicketRuleViewModel? ToRelatedTicketRuleViewModel(this RelatedTicketRule? source)
        {
            // requesterMode is filled here through MapRequesterModeToView, so a stored mode id it
            // doesn't know throws during this call.
            var result = MapToRelatedTicketRuleViewModel(source);
            // This reverses the split in ToRelatedTicketRule: InDirection true becomes side 1 and
            // false becomes side 2, so an entity saved with side 1 gets the same composite id
            // back.
            result.RelationCompositeId = Mimerex.WebApp.Service.SD.Ticket.TicketRelationService.GetCompositeId(source!.TicketRelationTypeId, source.InDirection ? 1 : 2);
            switch (source.RelatedTicketRuleRequesterModeId)
            {
                // The stored rule has a null RequesterColumnId for this mode, so the fixed column
                // is looked up again. For example, a view that chose liHdTicketUserPersonId is
                // saved as ContactPerson with no column, and it reloads as SourceRequestField with
                // that column's id.
                case (byte)RelatedTicketRuleRequesterModeEnum.ContactPerson:
                    result.RequesterColumnId = tColumn.GetByTableName("liHdTicketUserPersonId", nameof(TableEnum.tHdTicket)).iColumnId;
                    result.RequesterPersonId = null;
                    break;
                case (byte)RelatedTicketRuleRequesterModeEnum.SolverPerson:
                    result.RequesterColumnId = tColumn.GetByTableName("liHdTicketSolverPersonId", nameof(TableEnum.tHdTicket)).iColumnId;
                    result.RequesterPersonId = null;
                    break;
                // The stored column id is kept as copied; only a stray person id is cleared.
                case (byte)RelatedTicketRuleRequesterModeEnum.AnyPersonField:
                    result.RequesterPersonId = null;
                    break;
                case (byte)RelatedTicketRuleRequesterModeEnum.SpecificRequester:
                    result.RequesterColumnId = null;
                    break;
                default:
                    break;
            };
            return result;
        }

        /// <summary>
        /// Collapses the stored mode id into the two choices the view shows. ContactPerson,
        /// SolverPerson and AnyPersonField all become SourceRequestField, and
        /// ToRelatedTicketRuleViewModel tells them apart by the column id it restores.
        /// </summary>
        private static RelatedTicketRuleViewModel.RequesterModeForView MapRequesterModeToView(byte modeId)
        {
            switch (modeId)
            {
                case (byte)RelatedTicketRuleRequesterModeEnum.ContactPerson:
                case (byte)RelatedTicketRuleRequesterModeEnum.SolverPerson:
                case (byte)RelatedTicketRuleRequesterModeEnum.AnyPersonField:
                    return RelatedTicketRuleViewModel.RequesterModeForView.SourceRequestField;
                case (byte)RelatedTicketRuleRequesterModeEnum.SpecificRequester:
                    return RelatedTicketRuleViewModel.RequesterModeForView.SpecificRequester;
                default:
                    throw new InvalidOperationException($"Unknown RelatedTicketRuleRequesterModeId: {modeId}");
            }
        }
    }
}
