/*
 * Handles a user's confirmation of assets assigned to them and creates the transfer documents for
 * confirmed assets. ConfirmAsset writes the accepted, found and checked-date properties inside one
 * transaction. CreateTransferDocumentsAsync groups confirmed assets by who handed them over, then
 * builds one print model and printed report per group. From each report it creates a transfer
 * document from that person to the current person. The query methods only ask the repository when
 * the required features are activated.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AssetConfirmation;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models.AM.Objects;

namespace Mimerex.WebApp.Service.AM;

public class AssetConfirmationService : IAssetConfirmationService
{
    private readonly IAssetConfirmationRepository assetConfirmationRepository;
    private readonly IObjectService objectService;
    private readonly IObjectPrintService objectPrintService;
    private readonly IPrintReportTemplatesService printReportTemplatesService;
    private readonly IPersonService personService;

    public AssetConfirmationService(
        IAssetConfirmationRepository assetConfirmationRepository,
        IObjectService objectService,
        IObjectPrintService objectPrintService,
        IPrintReportTemplatesService printReportTemplatesService,
        IPersonService personService)
    {
        this.assetConfirmationRepository = assetConfirmationRepository;
        this.objectService = objectService;
        this.objectPrintService = objectPrintService;
        this.printReportTemplatesService = printReportTemplatesService;
        this.personService = personService;
    }

    public void ConfirmAsset(int nodeId, bool? accepted)
    {
        // When accepted is null nothing is written, but the transaction is still opened and
        // committed.
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            scope.BeginTransaction();

            var templateId = objectService.GetByIdOrNotExists(nodeId).lintClassId;

            if (accepted != null)
            {

                if (ObjectProperty.TemplateContains(templateId, API.Common.Model.Database.tblKind.KindCode.ConfirmAccepted))
                {
                    // Accepted maps to the value-list entry with behavior id 2 and rejected to id
                    // 3, the same pairing the asset check uses.
                    var acceptedValues = ObjectProperty.GetValueList(0, 191);

                    ObjectProperty.Update(nodeId, API.Common.Model.Database.tblKind.KindCode.ConfirmAccepted, accepted.Value
                        ? acceptedValues.FirstOrDefault(x => x.KindValueBehaviorId == 2)?.txtValue
                        : acceptedValues.FirstOrDefault(x => x.KindValueBehaviorId == 3)?.txtValue,
                        saveHistory: false, saveAuditTrail: true);
                }

                // Found status is only touched when the template has both the found flag and the
                // last-checked date, so a confirmation never writes one without the other.
                if(ObjectProperty.TemplateContains(templateId, API.Common.Model.Database.tblKind.KindCode.MarkLastFoundYesNo)
                    && ObjectProperty.TemplateContains(templateId, API.Common.Model.Database.tblKind.KindCode.LastCheckedDate))
                {
                    var statuses = ObjectProperty.GetValueList(0, 178);

                    ObjectProperty.Update(nodeId, API.Common.Model.Database.tblKind.KindCode.MarkLastFoundYesNo, accepted.Value
                        ? statuses.FirstOrDefault(x => x.KindValueBehaviorId == 2)?.txtValue
                        : statuses.FirstOrDefault(x => x.KindValueBehaviorId == 3)?.txtValue,
                        saveHistory: false, saveAuditTrail: true);

                    if (accepted.Value)
                        ObjectProperty.Update(nodeId, API.Common.Model.Database.tblKind.KindCode.LastCheckedDate, System.DateTime.Today, saveHistory: false, saveAuditTrail: true);
                }
            }
            scope.CommitTransaction();
        }
    }

    /// <summary>
    /// The repository is called once per asset, one call after another, so the number of calls
    /// grows with the list. Grouping by transferor id puts all assets from the same person into one
    /// group.
    /// </summary>
    private async Task<IEnumerable<IGrouping<int, AssetTransferorModel>>> GetTransferorGroupsAsync(IEnumerable<AssetAssignmentRecord> confirmedAssetsList, CancellationToken cancellationToken)
    {
        var confirmedAssetTransferorIds = new List<AssetTransferorModel>();
        foreach (var i in confirmedAssetsList.Select(i => i.Id))
        {
            confirmedAssetTransferorIds.Add(new() { ObjectId = i, TransferorId = await assetConfirmationRepository.GetTransferorIdAsync(i, cancellationToken) });
        }

        return confirmedAssetTransferorIds.GroupBy(i => i.TransferorId);
    }

    public async Task CreateTransferDocumentsAsync(IEnumerable<AssetAssignmentRecord> confirmedAssetsList, int printReportTemplateId, CancellationToken cancellationToken)
    {
        // Each group becomes one document. For example, assets 10 and 11 from transferor 7 and
        // asset 12 from transferor 8 give two documents, with ObjectIds "10,11" and "12".
        foreach (var confirmedAsset in await GetTransferorGroupsAsync(confirmedAssetsList, cancellationToken))
        {
            var transferorId = confirmedAsset.Key;
            var confirmedAssetIds = confirmedAsset.Select(i => i.ObjectId);

            Models.AM.Objects.ObjectsPrintModel objectPrintModel;

            objectPrintModel = objectPrintService.GetObjectPrintModel(string.Join(',', confirmedAssetIds), false);

            // Child nodes are left out so only the confirmed assets themselves appear on the
            // report.
            objectPrintModel.WithoutChildrenNodes = true;
            SetupPrintModel(objectPrintModel, printReportTemplateId, transferorId);

            // Only the first tuple item is kept and used as the HTML of the generated document.
            var printReport = API.AM.ObjectPrint.AssemblePrintReport(objectPrintModel.ToApiModel(), false).Item1;

            // The three change-report template types keep the transfer confirm type chosen on the
            // print model, and every other template type is recorded as Internal.
            var transferType = (int)(objectPrintModel.SelectedPrintReportTemplate.Type == API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.ReportWithChangesAndIntToAndExt ||
                                      objectPrintModel.SelectedPrintReportTemplate.Type == API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.ReportWithChangesAndExtFrom ||
                                      objectPrintModel.SelectedPrintReportTemplate.Type == API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.ReportWithComponentChanges
                ? objectPrintModel.TransferConfirmTypeId
                : (int)API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.Internal);

            // The transferor's user node is the source and the current person's user node is the
            // destination. The document number is the one reserved in SetupPrintModel.
            var model = new GeneratePdfModel
            {
                IssuedDate = System.DateTime.Now,
                DocumentNumber = objectPrintModel.DocumentNumber,
                Text = "",
                SourceObjectId = Person.GetUserNodeId(transferorId),
                DestinationObjectId = Person.GetUserNodeId(PersonPrincipal.CurrentPersonId),
                DocumentFolderId = 1,
                GenerateNewDocument = true,
                TransferConfirmType = transferType,
                Html = printReport,
                CreatorId = PersonPrincipal.CurrentPersonId,
                Invalidated = false,
                ObjectIds = string.Join(',', confirmedAssetIds),
                HandingOverUserName = objectPrintModel.HandingOverUser.Name,
                RecipientUserName = objectPrintModel.RecipientUser.Name,
                PrintTemplateType = objectPrintModel.SelectedPrintReportTemplate.Type
            };
            objectPrintService.CreateTansferDocument(model);
        }
    }

    /// <summary>
    /// The sequence id must be set on the template before GetNextSequenceValue, which reads it from
    /// SelectedPrintReportTemplate. GenerateNewDocument must also be set first because it is passed
    /// in. The template object from the list is changed in place, and it uses the first enabled
    /// sequence.
    /// </summary>
    private void SetupPrintModel(Models.AM.Objects.ObjectsPrintModel objectPrintModel, int printReportTemplateId, int transferorId)
    {
        var reportTemplate = printReportTemplatesService.GetPrintReportTemplateList().Where(i => i.Id == printReportTemplateId).FirstOrDefault();
        reportTemplate.SequenceId = printReportTemplatesService.GetEnabledSequenceInfoList().FirstOrDefault().Id;

        objectPrintModel.SelectedPrintReportTemplate = reportTemplate;
        objectPrintModel.GenerateNewDocument = true;
        objectPrintModel.DocumentNumber = objectPrintService.GetNextSequenceValue(objectPrintModel.GenerateNewDocument, objectPrintModel.SelectedPrintReportTemplate.SequenceId, objectPrintModel.DocumentNumber);
        // The current person is always the recipient and the transferor is the one handing over.
        // Their names also go onto the generated document.
        objectPrintModel.RecipientUser = new()
        {
            ObjectId = Person.GetUserNodeId(PersonPrincipal.CurrentPersonId),
            Name = personService.GetById(PersonPrincipal.CurrentPersonId).sPerson
        };
        objectPrintModel.HandingOverUser = new()
        {
            ObjectId = Person.GetUserNodeId(transferorId),
            Name = personService.GetById(transferorId).sPerson
        };
    }

    public async Task<IEnumerable<AssetConfirmationModel>> GetAssetsForConfirmationAsync(int userNodeId, CancellationToken cancellationToken)
    {
        return await assetConfirmationRepository.GetAssetsForConfirmationAsync(userNodeId, cancellationToken);
    }

    public async Task<IEnumerable<DocumentConfirmationModel>> GetUnsignedDocumentsAsync(int userNodeId, CancellationToken cancellationToken)
    {
        return await assetConfirmationRepository.GetUnsignedDocumentsAsync(userNodeId, cancellationToken);
    }

    public async Task<bool> HasAnyUnsignedDocumentsAsync(int userNodeId, CancellationToken cancellationToken)
    {
        // && binds tighter than ||, so this needs electronic handover forms together with
        // inventory audits, or autopilot alone. The repository is only queried when that check
        // passes.
        return (ActivationHelper.IsElectronicHandoverFormsActivated && ActivationHelper.IsInventoryAuditsActivated ||
               ActivationHelper.IsAMAutopilotActivated)
            && await assetConfirmationRepository.HasAnyUnsignedDocumentsAsync(userNodeId, cancellationToken);
    }

    public async Task<bool> HasUserUnconfirmedAssetsAsync(int userNodeId, CancellationToken cancellationToken)
    {
        // Either autopilot or inventory audits is enough here, and the repository query is skipped
        // otherwise.
        return (ActivationHelper.IsAMAutopilotActivated || ActivationHelper.IsInventoryAuditsActivated)
            && await assetConfirmationRepository.HasUserUnconfirmedAssetsAsync(userNodeId, cancellationToken);
    }
}
