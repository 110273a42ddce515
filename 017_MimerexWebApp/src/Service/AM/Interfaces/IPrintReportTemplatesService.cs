/*
 * Lists print report templates, document folders for a person, enabled sequences and confirm
 * types. Each party of a transfer is resolved for an object node. The interface also checks
 * template use, deletes templates and lists barcode kinds.
 */
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Objects;
using Mimerex.WebApp.Models.AM.Property;
using static Mimerex.WebApp.ViewModels.DocumentsViewModel;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IPrintReportTemplatesService
    {
        IEnumerable<PrintReportTemplateInfo> GetPrintReportTemplateList();

        /// <summary>
        /// Takes a person id and a DocumentFolders value from DocumentsViewModel.
        /// </summary>
        IEnumerable<DocumentFolder> GetDocumentFolderListForPerson(int personId, DocumentFolders documentFolders);

        IEnumerable<SequenceInfo> GetEnabledSequenceInfoList();

        /// <summary>
        /// The confirm type ids arrive as one string.
        /// </summary>
        IEnumerable<TransferConfirmType> GetTransferConfirmTypeList(string transferConfirmTypeIds);

        /// <summary>
        /// The logged-on person's node id is nullable, and GetRecipientPerson takes the same three
        /// inputs.
        /// </summary>
        PrintTemplateTransferObject GetHandingOverPerson(int loggedOnPersonId, int? loggedOnPersonNodeId, int objectNodeId);

        PrintTemplateTransferObject GetRecipientPerson(int loggedOnPersonId, int? loggedOnPersonNodeId, int objectNodeId);

        /// <summary>
        /// This one and the next two need only the object node id, with no person inputs.
        /// </summary>
        PrintTemplateTransferObject GetHandingOverOrganization(int objectNodeId);

        PrintTemplateTransferObject GetRecipientOrganization(int objectNodeId);

        PrintTemplateTransferObject GetOriginalPerson(int objectNodeId);

        /// <summary>
        /// Node ids arrive as one string, and an int count is returned.
        /// </summary>
        int GetTotalInvolvingObjectsCount(string nodeIds);

        bool IsUsed(int id);

        void Delete(int id);

        IEnumerable<tblKindLoc> GetBarcodeKinds();
    }
}
