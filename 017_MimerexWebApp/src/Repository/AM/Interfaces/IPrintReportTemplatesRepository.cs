/*
 * Declares reads for print report templates and the data filled into them: template lists,
 * document folders, sequences, transfer confirm types, the persons and organizations handing an
 * object over and receiving it, and barcode kinds, plus IsUsed and Delete for templates.
 */
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Objects;
using Mimerex.WebApp.Models.AM.Property;
using static Mimerex.WebApp.ViewModels.DocumentsViewModel;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface IPrintReportTemplatesRepository
{
    IEnumerable<PrintReportTemplate> GetPrintReportTemplates();
    IEnumerable<PrintReportTemplateInfo> GetPrintReportTemplateList();
    IEnumerable<DocumentFolder> GetDocumentFolderListForPerson(int personId, DocumentFolders documentFolders);
    IEnumerable<SequenceInfo> GetEnabledSequenceInfoList();
    IEnumerable<TransferConfirmType> GetTransferConfirmTypeList(string transferConfirmTypeIds);
    /// <summary>
    /// Person lookups take the logged-on person and that person's nullable node id along with the
    /// object node; the organization and original-person lookups take only the object node.
    /// </summary>
    PrintTemplateTransferObject GetHandingOverPerson(int loggedOnPersonId, int? loggedOnPersonNodeId, int objectNodeId);
    PrintTemplateTransferObject GetRecipientPerson(int loggedOnPersonId, int? loggedOnPersonNodeId, int objectNodeId);
    PrintTemplateTransferObject GetHandingOverOrganization(int objectNodeId);
    PrintTemplateTransferObject GetRecipientOrganization(int objectNodeId);
    PrintTemplateTransferObject GetOriginalPerson(int objectNodeId);
    int GetTotalInvolvingObjectsCount(string nodeIds);
    List<PrintReportTemplate> GetPrintReportTemplatesOfTypes(IEnumerable<int> typeIds);
    bool IsUsed(int id);
    void Delete(int id);
    IEnumerable<tblKindLoc> GetBarcodeKinds(int localeId);
}
