/*
 * Translates link types between the NodeRelationType entity and the admin edit view model in both
 * directions through Mapperly-generated methods. Going to the view, the id is renamed and the
 * one-to-many flag becomes localized display text. Going back, that text and the other form-only
 * fields are dropped, and the entity's version, audit and behaviour fields are left unset.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels.Admin;
using Riok.Mapperly.Abstractions;
using System;

namespace Mimerex.WebApp.Mappers.AM
{
    [Mapper]
    internal static partial class LinkTypeMapper
    {
        #region Mapping - NodeRelationType => EditLinkTypeViewModel

        /// <summary>
        /// VersionTimestamp is not filled by this mapping, so it stays at whatever a new
        /// EditLinkTypeViewModel holds.
        /// </summary>
        [MapProperty(nameof(NodeRelationType.id), nameof(EditLinkTypeViewModel.Id))]
        [MapProperty(nameof(NodeRelationType.OneToMany), nameof(EditLinkTypeViewModel.Multiplicity), Use = nameof(MapMultiplicity))]
        [MapperIgnoreTarget(nameof(EditLinkTypeViewModel.VersionTimestamp))]
        public static partial EditLinkTypeViewModel ToEditLinkTypeViewModel(this NodeRelationType source);

        /// <summary>
        /// Turns the flag into text for display: true gives Localization.OneToMany and false gives
        /// Localization.ManyToMany.
        /// </summary>
        private static string MapMultiplicity(bool oneToMany)
            => oneToMany
                ? Localization.OneToMany
                : Localization.ManyToMany;

        #endregion Mapping - NodeRelationType => EditLinkTypeViewModel

        #region Mapping - EditLinkTypeViewModel => NodeRelationType

        /// <summary>
        /// Multiplicity is display text and is not parsed back into the flag. The ignored targets,
        /// such as Version and the created and modified stamps, stay at the values of a new
        /// NodeRelationType, so the result carries none of the stored row's values for them.
        /// </summary>
        [MapProperty(nameof(EditLinkTypeViewModel.Id), nameof(NodeRelationType.id))]
        [MapperIgnoreSource(nameof(EditLinkTypeViewModel.Multiplicity))]
        [MapperIgnoreSource(nameof(EditLinkTypeViewModel.IsRealTime))]
        [MapperIgnoreSource(nameof(EditLinkTypeViewModel.MaxNumberOfNodesSourceToDestination))]
        [MapperIgnoreSource(nameof(EditLinkTypeViewModel.MaxNumberOfNodesDestinationToSource))]
        [MapperIgnoreSource(nameof(EditLinkTypeViewModel.DetermineEffectOnLinkedNodes))]
        [MapperIgnoreSource(nameof(EditLinkTypeViewModel.MarkLinkedNodesAsRelated))]
        [MapperIgnoreSource(nameof(EditLinkTypeViewModel.NodesToDelete))]
        [MapperIgnoreSource(nameof(EditLinkTypeViewModel.IsModified))]
        [MapperIgnoreSource(nameof(EditLinkTypeViewModel.ChangedShowName))]
        [MapperIgnoreSource(nameof(EditLinkTypeViewModel.Error))]
        [MapperIgnoreSource(nameof(EditLinkTypeViewModel.VersionTimestamp))]
        [MapperIgnoreTarget(nameof(NodeRelationType.Version))]
        [MapperIgnoreTarget(nameof(NodeRelationType.CreatedOnDateTime))]
        [MapperIgnoreTarget(nameof(NodeRelationType.CreatedByPersonId))]
        [MapperIgnoreTarget(nameof(NodeRelationType.ModifiedByPersonId))]
        [MapperIgnoreTarget(nameof(NodeRelationType.ModifiedOnDateTime))]
        [MapperIgnoreTarget(nameof(NodeRelationType.ValidForClasses))]
        [MapperIgnoreTarget(nameof(NodeRelationType.Validon))]
        [MapperIgnoreTarget(nameof(NodeRelationType.ValidOnAlertMessage))]
        [MapperIgnoreTarget(nameof(NodeRelationType.InterfaceOrder))]
        [MapperIgnoreTarget(nameof(NodeRelationType.NodeRelationTypeBehavior))]
        [MapperIgnoreTarget(nameof(NodeRelationType.NodeRelationTypeSensor))]
        public static partial NodeRelationType ToNodeRelationType(this EditLinkTypeViewModel source);

        #endregion Mapping - EditLinkTypeViewModel => NodeRelationType
    }
}
