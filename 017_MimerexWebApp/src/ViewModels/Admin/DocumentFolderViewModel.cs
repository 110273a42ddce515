/*
 * View models for document folder admin pages: a list page and a rights page, each building its
 * grid on construction, plus plain form models for editing one folder and one folder right. The
 * folder form carries its rights as EditDocumentFolderRightViewModel items.
 */
using Mimerex.WebApp.Models.Admin.DocumentFolders;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.ViewModels.Admin
{
    public class DocumentFolderViewModel
    {
        public DocumentFolderViewModel()
        {
            Grid = new DocumentFoldersGrid();
        }

        public DocumentFoldersGrid Grid { get; set; }
    }

    public class EditDocumentFolderViewModel
    {
        public int id { get; set; }
        public string Name { get; set; }
        public bool Objects { get; set; }
        public bool SwLicenses { get; set; }
        public bool Stocktakings { get; set; }

        // Read only when a folder is edited (DocumentFolderMapper leaves them out of the folder's view).
        public int? ParentFolderId { get; set; }
        public IEnumerable<SelectListItem> ParentFolders { get; set; }
        public IEnumerable<EditDocumentFolderRightViewModel> DocumentFolderRights { get; set; }
        public bool IsLastHasRight { get; set; }
        public bool Container { get; set; }
        public bool Course { get; set; }
        public bool Servers { get; set; }
        public bool WebServers { get; set; }
        public bool Database { get; set; }
        public bool HomeOffice { get; set; }
        public bool Laptop { get; set; }
        public bool Switch { get; set; }
        public bool Telephone { get; set; }
        public bool VirtualMachine { get; set; }
        public bool WifiRouter { get; set; }
        public bool Workstation { get; set; }
    }

    public class DocumentFolderRightViewModel
    {
        /// <summary>
        /// The grid is built for the given folder id, and that id is kept for the view.
        /// DocumentFolderName is not set here and must be filled by the caller.
        /// </summary>
        public DocumentFolderRightViewModel(int documentFolderId)
        {
            Grid = new DocumentFolderRightsGrid(documentFolderId);
            DocumentFolderId = documentFolderId;
        }

        public DocumentFolderRightsGrid Grid { get; set; }

        public int DocumentFolderId { get; set; }

        public string DocumentFolderName { get; set; }
    }

    public class EditDocumentFolderRightViewModel
    {
        public int id { get; set; }
        public int DocumentFolderId { get; set; }
        public int? PersonId { get; set; }
        public int? RoleId { get; set; }
        /// <summary>
        /// The rights are nullable, so a right missing from the posted form stays null instead of
        /// becoming false.
        /// </summary>
        public bool? CanRead { get; set; }
        public bool? CanModify { get; set; }
        public bool? CanDelete { get; set; }
        public int MemberId { get; set; }
        public bool IsPerson { get; set; }
        public string FolderName { get; set; }
    }
}
