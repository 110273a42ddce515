/*
 * Gathers a document's display name, delete and change rights and removed state. It takes these
 * either from an already loaded detail model or by reading the document by Id from the repository.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Commands
{
    public class DocumentsHelper
    {
        public bool Selected { get; set; }
        public bool ChangePermissions { get; set; }
        public bool RemovePermissions { get; set; }
        public bool Removed { get; set; }
        public bool ShowNewButton { get; set; }
        public string Name { get; set; }
        public bool SelectedItem { get; set; }
        public int? Id { get; set; }
        public List<int> ObjectIds { get; set; }

        /// <summary>
        /// Copies from the model without touching Id or ObjectIds; a null CanDelete or CanModify
        /// right counts as false.
        /// </summary>
        public void LoadFromModel(AMDocumentDetailInfoModel model)
        {
            Name = model.Name;
            RemovePermissions = model.Rights.CanDelete.GetValueOrDefault();
            ChangePermissions = model.Rights.CanModify.GetValueOrDefault();
            Removed = model.Document.dteRemoved != null;
        }

        /// <summary>
        /// Id must be set before calling, because the (int) cast of a null Id throws. The name
        /// joins IdNumber and Name; a longer name is cut to its first 20 characters plus
        /// Localization.Dots, so a 25-character name keeps 20. Rights are checked for the current
        /// person against the document's folder.
        /// </summary>
        public void LoadFromDB()
        {
            IDocumentFolderService folderService = new DocumentFolderService();
            IAMDocumentRepository amDocumentRepository = new AMDocumentRepository();
            tblDocument doc = amDocumentRepository.GetById((int)Id);
            string name = doc.IdNumber + " " + doc.Name;
            Name = name?.Length > 20 ? name.Substring(0, 20) + Localization.Dots : name;
            RemovePermissions = folderService.UserHasRightToDelete(doc.DocumentFolderId, PersonPrincipal.CurrentPersonId);
            ChangePermissions = folderService.UserHasRightToChange(doc.DocumentFolderId, PersonPrincipal.CurrentPersonId);
            Removed = doc.dteRemoved != null;
        }
    }
}
