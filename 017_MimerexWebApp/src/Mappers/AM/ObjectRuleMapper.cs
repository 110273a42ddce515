/*
 * Builds the detail and edit view models for object rules from ObjectRuleModel. Mapperly generates
 * the two base mappings. Private helpers turn the destination, the any-source flag and the objects
 * to move into the edit form's type switches, ids and suggestion lists.
 * ToObjectRuleEditViewModelFull runs the generated edit mapping first and then overwrites the
 * source and objects-to-move settings. It has to, because the generated step sees only the
 * any-source flag when choosing the source type.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.ObjectRules;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels.Admin;
using Riok.Mapperly.Abstractions;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Mappers.AM
{
    [Mapper]
    internal static partial class ObjectRuleMapper
    {
        #region Mapping - ObjectRuleModel => ObjectRuleDetailViewModel

        /// <summary>
        /// The two helpers below convert ObjectDetail to ObjectDetailViewModel, one for a list and
        /// one for a single item.
        /// </summary>
        [MapperIgnoreSource(nameof(ObjectRuleModel.AnySource))]
        [MapperIgnoreSource(nameof(ObjectRuleModel.DestinationId))]
        [MapperIgnoreSource(nameof(ObjectRuleModel.MoveAnyObject))]
        [MapperIgnoreSource(nameof(ObjectRuleModel.ObjectsToMoveIds))]
        [MapperIgnoreSource(nameof(ObjectRuleModel.SourceIds))]
        public static partial ObjectRuleDetailViewModel ToObjectRuleDetailViewModel(this ObjectRuleModel source);

        /// <summary>
        /// A null list maps to null rather than to an empty list. Each item is copied field by
        /// field.
        /// </summary>
        private static List<ObjectDetailViewModel> MapObjectDetails(List<ObjectDetail> source)
            => source?.Select(o => new ObjectDetailViewModel
            {
                Id = o.Id,
                TemplateNodeId = o.TemplateNodeId,
                IsType = o.IsType,
                IconId = o.IconId,
                Name = o.Name
            }).ToList();

        /// <summary>
        /// Null in gives null out, so an absent object stays absent in the view model.
        /// </summary>
        private static ObjectDetailViewModel MapObjectDetail(ObjectDetail source)
            => source != null
                ? new ObjectDetailViewModel
                {
                    Id = source.Id,
                    TemplateNodeId = source.TemplateNodeId,
                    IsType = source.IsType,
                    IconId = source.IconId,
                    Name = source.Name
                }
                : null;

        #endregion Mapping - ObjectRuleModel => ObjectRuleDetailViewModel

        #region Mapping - ObjectRuleModel => ObjectRuleEditViewModel
        /// <summary>
        /// The three destination helpers split one ObjectDetail over three form fields. For Id 42
        /// with IsType false, the form gets Object, object id 42 and type id null. With IsType
        /// true, it gets Type, object id null and type id 42. A null destination gives Object with
        /// both ids null.
        /// </summary>
        private static ObjectRuleType MapDestinationType(ObjectDetail destination)
        => destination == null || !destination.IsType
            ? ObjectRuleType.Object
            : ObjectRuleType.Type;

        private static int? MapDestinationObjectId(ObjectDetail destination)
            => destination == null || destination.IsType
                ? null
                : destination.Id;

        private static int? MapDestinationTypeId(ObjectDetail destination)
            => destination == null || !destination.IsType
                ? null
                : destination.Id;

        /// <summary>
        /// This helper only tells All apart from the rest. A rule with specific sources always
        /// comes out as Object here, and ToObjectRuleEditViewModelFull switches it to Type when the
        /// first source is a type.
        /// </summary>
        private static ObjectRuleType MapSourceType(bool anySource)
            => anySource
                ? ObjectRuleType.All
                : ObjectRuleType.Object; // Default to Object, will be adjusted later if needed

        /// <summary>
        /// Null and empty both give an empty list, so this helper never hands the form null for its
        /// initial suggestions.
        /// </summary>
        private static List<SuggestDictModel> MapObjectsToMoveInitial(List<ObjectDetail> objectsToMove)
        {
            return objectsToMove == null || objectsToMove.Count <= 0
                ? []
                : objectsToMove.Select(o => new SuggestDictModel
                {
                    Id = o.Id,
                    Name = o.Name,
                    IconId = o.IconId
                }).ToList();
        }

        #endregion Mapping - ObjectRuleModel => ObjectRuleEditViewModel

        #region Mapping - ObjectRuleModel => ObjectRuleEditViewModel

        /// <summary>
        /// Each MapPropertyFromSource line sends the whole rule into an Ignore helper. As a result,
        /// IsPopup becomes false, and the text fields and SqlConditionVariables become null instead
        /// of being matched by name.
        /// </summary>
        [MapPropertyFromSource(nameof(ObjectRuleEditViewModel.IsPopup), Use = nameof(IgnoreBool))]
        [MapPropertyFromSource(nameof(ObjectRuleEditViewModel.Destination), Use = nameof(IgnoreString))]
        [MapPropertyFromSource(nameof(ObjectRuleEditViewModel.Source), Use = nameof(IgnoreString))]
        [MapPropertyFromSource(nameof(ObjectRuleEditViewModel.SourceForType), Use = nameof(IgnoreString))]
        [MapPropertyFromSource(nameof(ObjectRuleEditViewModel.ObjectsToMove), Use = nameof(IgnoreString))]
        [MapPropertyFromSource(nameof(ObjectRuleEditViewModel.SqlConditionVariables), Use = nameof(IgnoreList))]
        [MapProperty(nameof(ObjectRuleModel.Id), nameof(ObjectRuleEditViewModel.Id))]
        [MapProperty(nameof(ObjectRuleModel.Destination), nameof(ObjectRuleEditViewModel.DestinationType), Use = nameof(MapDestinationType))]
        [MapProperty(nameof(ObjectRuleModel.Destination), nameof(ObjectRuleEditViewModel.DestinationObjectId), Use = nameof(MapDestinationObjectId))]
        [MapProperty(nameof(ObjectRuleModel.Destination), nameof(ObjectRuleEditViewModel.DestinationTypeId), Use = nameof(MapDestinationTypeId))]
        [MapProperty(nameof(ObjectRuleModel.AnySource), nameof(ObjectRuleEditViewModel.SourceType), Use = nameof(MapSourceType))]
        [MapProperty(nameof(ObjectRuleModel.ObjectsToMove), nameof(ObjectRuleEditViewModel.ObjectsToMoveInitial), Use = nameof(MapObjectsToMoveInitial))]
        [MapperIgnoreSource(nameof(ObjectRuleModel.TypeIdsAccToClassOrigin))]
        [MapperIgnoreSource(nameof(ObjectRuleModel.TypeIdsAccToClassDest))]
        public static partial ObjectRuleEditViewModel ToObjectRuleEditViewModel(this ObjectRuleModel source);

        private static List<NestedDropdownListItem> IgnoreList(ObjectRuleModel rule)
            => null;

        private static bool IgnoreBool(ObjectRuleModel rule)
           => false;

        private static string IgnoreString(ObjectRuleModel rule)
            => null;

        /// <summary>
        /// Mapuje ObjectRuleModel na ObjectRuleEditViewModel.
        /// Po mapování se SourceType, SourceInitial, SourceForObject a ObjectsToMoveType nastaví podle vstupních dat.
        /// </summary>
        public static ObjectRuleEditViewModel ToObjectRuleEditViewModelFull(this ObjectRuleModel source)
        {
            // The generated mapping runs first. The steps below only overwrite the values that
            // depend on the source list and on the move-any flag.
            var viewModel = ToObjectRuleEditViewModel(source);

            // Nastavíme SourceType podle vstupních dat
            if (source.AnySource)
            {
                // AnySource wins even when sources are listed. If AnySource is false and there are
                // no sources, nothing in this block runs and SourceType stays Object.
                viewModel.SourceType = ObjectRuleType.All;
            }
            else if (source.Source != null && source.Source.Count > 0)
            {
                // Only the first source is checked, and its kind decides for the whole list. If it
                // is a type, every source goes to SourceInitial as a suggestion. Otherwise
                // SourceForObject gets all the ids joined by commas; for example, ids 3 and 7 give
                // "3,7".
                viewModel.SourceType = source.Source[0].IsType
                    ? ObjectRuleType.Type
                    : ObjectRuleType.Object;

                viewModel.SourceInitial = source.Source[0].IsType
                    ? source.Source
                        .Select(o => new SuggestDictModel
                        {
                            Id = o.Id,
                            Name = o.Name,
                            IconId = o.IconId
                        }).ToList()
                    : new List<SuggestDictModel>();

                viewModel.SourceForObject = !source.Source[0].IsType
                    ? string.Join(",", source.Source.Select(o => o.Id.ToString()))
                    : null;
            }

            // Nastavíme ObjectsToMoveInitial podle vstupních dat
            viewModel.ObjectsToMoveType = source.MoveAnyObject
                ? ObjectRuleType.AnyObject
                : ObjectRuleType.Type;

            // When any object may move, this replaces the list built by MapObjectsToMoveInitial
            // with an empty one, so no stored objects are offered as initial suggestions in that
            // mode. If MoveAnyObject is false and objects are present, the mapped list stays.
            if (source.MoveAnyObject || source.ObjectsToMove == null || source.ObjectsToMove.Count == 0)
                viewModel.ObjectsToMoveInitial = new List<SuggestDictModel>();

            return viewModel;
        }

        #endregion Mapping - ObjectRuleModel => ObjectRuleEditViewModel
    }
}
