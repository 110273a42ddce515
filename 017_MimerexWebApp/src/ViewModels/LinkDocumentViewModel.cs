/*
 * Carries the state of the dialog that links a document to objects or a licence. The constructor
 * keeps the object IDs both as a sequence and as a JSON array string, for example [3,7]. It also
 * stores the licence ID, the add mode and the folder-permission flag.
 */
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Service.AM.Interfaces;
using Newtonsoft.Json;

namespace Mimerex.WebApp.ViewModels
{
    public class LinkDocumentViewModel
    {
        public IEnumerable<int> ObjectIds { get; set; }

        public string ObjectIdsJson { get; set; }

        public int? DocumentId { get; set; }

        public int? LicenseId { get; set; }

        public bool AnyDocumentFolderChangePermission { get; set; }

        public AddDocumentType AddDocumentType { get; set; }

        public LinkDocumentViewModel()
        {
        }

        public LinkDocumentViewModel(IEnumerable<int> objectIds, int? licenseId, AddDocumentType addDocumentType, bool anyDocumentFolderChangePermission)
        {
            this.ObjectIds = objectIds;
            this.LicenseId = licenseId;
            // Serialized once here, so later changes to ObjectIds do not update ObjectIdsJson.
            this.ObjectIdsJson = JsonConvert.SerializeObject(objectIds);
            this.AnyDocumentFolderChangePermission = anyDocumentFolderChangePermission;
            this.AddDocumentType = addDocumentType;
        }
    }
}
