/*
 * Builds the view model for editing one relation between two objects. The relation is loaded by
 * id, and each of its end nodes is turned into an object suggest entry.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.AM.Object.Suggest;

namespace Mimerex.WebApp.Models.AM.Object
{
    public class EditRelationModel
    {
        /// <summary>
        /// Each EditRelationModel creates its own service instances, which the two methods below
        /// share.
        /// </summary>
        private readonly IObjectService objectService = new ObjectService();
        private readonly IObjectRelationService objectRelationService = new ObjectRelationService();

        public EditRelationViewModel GetRelationViewModel(int relationId)
        {
            var result = new EditRelationViewModel();

            var relation = objectRelationService.GetById(relationId);

            // BeginNodeId becomes the source and EndNodeId the target, so the edit form shows the
            // relation in its stored direction.
            result.SourceObject = GetObjectSuggestValue(relation.BeginNodeId);
            result.TargetObject = GetObjectSuggestValue(relation.EndNodeId);
            result.RelationId = relation.id;
            result.RelationTypeId = relation.NodeRelationTypeId;

            return result;
        }

        public ObjectSuggestViewModel GetObjectSuggestValue(int objectId)
        {
            var obj = objectService.GetByIdOrNotExists(objectId);
            var result = new ObjectSuggestViewModel
            {
                Id = obj.intNodeId,
                Name = obj.txtName,
                IconId = obj.lintIconId,
                Path = obj.txtPath
            };

            return result;
        }
    }
}
