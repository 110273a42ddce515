/*
 * Builds the model for an object's attachments tab. The base constructor loads the object's info
 * first. This constructor then points at the attachments partial view, creates a grid bound to the
 * same object id, and records two edit flags for the view.
 */
using Mimerex.API.AM;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Common;
using ObjectRightModel = Mimerex.API.AM.Model.ObjectRight;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailAttachmentsTabModel : ObjectDetailBaseTabModel
    {
        public const string TabName = "attachments";
        public ObjectAttachmentsGrid Grid { get; set; }
        public bool HasObjectChangePermission { get; set; }
        public bool HasAnyDocumentFolderChangePermission { get; set; }
        public AttachmentsModel Attachments { get; set; }

        public ObjectDetailAttachmentsTabModel(int objectId, bool hasAnyDocumentFolderChangePermission)
            : base(objectId)
        {
            Path = "~/Views/AM/Object/Detail/_Attachments.cshtml";
            Grid = new ObjectAttachmentsGrid(objectId);

            // Checked here for the currently signed-in person, while the document-folder flag
            // below is computed by the caller and passed in.
            HasObjectChangePermission = ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, objectId, ObjectRightModel.Right.Change);
            HasAnyDocumentFolderChangePermission = hasAnyDocumentFolderChangePermission;
        }
    }
}
