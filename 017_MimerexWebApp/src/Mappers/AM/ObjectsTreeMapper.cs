/*
 * Shapes object tree nodes into view models, renaming id, name, isParent and drag to key, title,
 * folder and lazy, and drop. Both generated mappings leave children out. The two list methods are
 * lazy iterators that map each node and then one level of its children by hand. Neither method
 * maps grandchildren.
 */
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.ViewModels.AM;
using Riok.Mapperly.Abstractions;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Mappers.AM
{
    [Mapper]
    internal static partial class ObjectsTreeMapper
    {
        #region Mapping - ObjectsTreeModel => ObjectsTreeViewModel

        /// <summary>
        /// Mapuje ObjectsTreeModel na ObjectsTreeViewModel
        /// </summary>
        [UserMapping(Default = true)]
        [MapProperty(nameof(ObjectsTreeModel.id), nameof(ObjectsTreeViewModel.key))]
        [MapProperty(nameof(ObjectsTreeModel.name), nameof(ObjectsTreeViewModel.title))]
        [MapProperty(nameof(ObjectsTreeModel.isParent), nameof(ObjectsTreeViewModel.folder))]
        [MapProperty(nameof(ObjectsTreeModel.isParent), nameof(ObjectsTreeViewModel.lazy))]
        [MapProperty(nameof(ObjectsTreeModel.drag), nameof(ObjectsTreeViewModel.drop))]
        [MapperIgnoreSource(nameof(ObjectsTreeModel.children))]
        [MapperIgnoreTarget(nameof(ObjectsTreeViewModel.children))]
        public static partial ObjectsTreeViewModel ToObjectsTreeViewModel(this ObjectsTreeModel source);

        /// <summary>
        /// Mapuje ObjectsTreeModel na ObjectsTreeAlertViewModel
        /// </summary>
        [MapProperty(nameof(ObjectsTreeModel.id), nameof(ObjectsTreeAlertViewModel.key))]
        [MapProperty(nameof(ObjectsTreeModel.name), nameof(ObjectsTreeAlertViewModel.title))]
        [MapProperty(nameof(ObjectsTreeModel.isParent), nameof(ObjectsTreeAlertViewModel.folder))]
        [MapProperty(nameof(ObjectsTreeModel.isParent), nameof(ObjectsTreeAlertViewModel.lazy))]
        [MapProperty(nameof(ObjectsTreeModel.drag), nameof(ObjectsTreeAlertViewModel.drop))]
        [MapperIgnoreSource(nameof(ObjectsTreeModel.children))]
        [MapperIgnoreTarget(nameof(ObjectsTreeAlertViewModel.children))]
        public static partial ObjectsTreeAlertViewModel ToObjectsTreeAlertViewModel(this ObjectsTreeModel source);

        /// <summary>
        /// Mapuje seznam ObjectsTreeModel na seznam ObjectsTreeViewModel
        /// </summary>
        public static IEnumerable<ObjectsTreeViewModel> ToObjectsTreeViewModelList(this IEnumerable<ObjectsTreeModel> nodes)
        {
            // The body runs only as the result is enumerated, so a null nodes argument throws at
            // that point and not at the call.
            foreach (var node in nodes)
            {
                var viewModel = node.ToObjectsTreeViewModel();
                // The generated mapping never touches children, so a leaf is given null explicitly
                // instead of whatever the view model starts with.
                if (node.children == null)
                {
                    viewModel.children = null;
                }
                else
                {
                    // Children become alert view models with requiredPropertyAlert forced to
                    // false, so only top-level nodes keep the alert value taken from the model.
                    viewModel.children = node.children.Select(c =>
                    {
                        var childViewModel = c.ToObjectsTreeAlertViewModel();
                        childViewModel.requiredPropertyAlert = false; // jen první úroveň potomků
                        return childViewModel;
                    }).ToList();
                }

                // Each node is yielded as soon as it and its children are mapped. Enumerating the
                // result twice maps everything again into new view model objects.
                yield return viewModel;
            }
        }

        /// <summary>
        /// Rekurzivně mapuje ObjectsTreeModel na ObjectsTreeAlertViewModel včetně všech potomků
        /// </summary>
        public static IEnumerable<ObjectsTreeAlertViewModel> ToObjectsTreeAlertViewModelList(this IEnumerable<ObjectsTreeModel> nodes)
        {
            // Unlike the method above, this one lets children keep the requiredPropertyAlert value
            // their mapping gives. The result still goes only two levels deep.
            foreach (var node in nodes)
            {
                var viewModel = node.ToObjectsTreeAlertViewModel();
                if (node.children == null)
                {
                    viewModel.children = null;
                }
                else
                {
                    viewModel.children = node.children.Select(c => c.ToObjectsTreeAlertViewModel()).ToList();
                }
                yield return viewModel;
            }
        }

        #endregion Mapping - ObjectsTreeModel => ObjectsTreeViewModel
    }
}
