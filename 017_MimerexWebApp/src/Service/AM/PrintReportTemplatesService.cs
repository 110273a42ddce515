/*
 * Serves print report template data by delegating to the injected repository, and reshapes only
 * the template list. GetPrintReportTemplateList reads template summaries and full database rows
 * separately, matches them by id, and copies label barcode settings and page layout onto each
 * summary before returning the same sequence. The other methods pass their arguments straight
 * through, except GetBarcodeKinds, which supplies the locale of the current person.
 */
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Objects;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.AM
{
    public class PrintReportTemplatesService : IPrintReportTemplatesService
    {
        /// <summary>
        /// The only collaborator, and every method reads or writes through it. The constructor
        /// stores it without a null check, so a null argument surfaces on first use.
        /// </summary>
        private readonly IPrintReportTemplatesRepository printReportTemplatesRepository;

        public PrintReportTemplatesService(IPrintReportTemplatesRepository printReportTemplatesRepository)
        {
            this.printReportTemplatesRepository = printReportTemplatesRepository;
        }

        /// <summary>
        /// The result is built by mutating the summaries from the first repository call. The added
        /// fields survive in the returned sequence only if that call yields a materialized
        /// collection rather than a query that is evaluated again.
        /// </summary>
        public IEnumerable<PrintReportTemplateInfo> GetPrintReportTemplateList()
        {
            IEnumerable<PrintReportTemplateInfo> templateInfos = printReportTemplatesRepository.GetPrintReportTemplateList();
            IEnumerable<PrintReportTemplate> dbTemplates = printReportTemplatesRepository.GetPrintReportTemplates();

            foreach (PrintReportTemplateInfo templateInfo in templateInfos)
            {
                // A linear search runs for each summary, and summaries with no matching database
                // row are left untouched. With 50 summaries and 50 rows this is up to 2,500 id
                // comparisons.
                PrintReportTemplate dbTemplate = dbTemplates.Where(t => t.id == templateInfo.Id).FirstOrDefault();
                if (dbTemplate != null)
                {
                    // A null type id counts as 0, so only rows whose type id is exactly 6 pass
                    // their label code type and barcode source kind to the summary.
                    if (dbTemplate.PrintReportTemplateTypeId.GetValueOrDefault() == 6)
                    {
                        templateInfo.AssetLabelCodeTypeId = dbTemplate.AssetCodeTypeId;
                        templateInfo.BarcodeSourcePropertyKindId = dbTemplate.BarcodeSourcePropKindId;
                    }

                    // Page settings are built only when all six dimensions are present; if any is
                    // null, PageSettings keeps whatever the summary already held. Inside, a null
                    // orientation falls to Portrait like false, and a null page-number flag
                    // becomes false.
                    if (dbTemplate.WidthMm != null && dbTemplate.HeightMm != null && dbTemplate.MarginTopMm != null && dbTemplate.MarginLeftMm != null && dbTemplate.MarginRightMm != null && dbTemplate.MarginBottomMm != null)
                    {
                        //from DB mapping
                        templateInfo.PageSettings = new PrintPageSettings
                        {
                            WidthMm = dbTemplate.WidthMm.Value,
                            HeightMm = dbTemplate.HeightMm.Value,
                            PageOrientation = dbTemplate.PageOrientation == true ? PrintPageSettings.OrientationType.Landscape : PrintPageSettings.OrientationType.Portrait,
                            ShowPageNumbers = dbTemplate.ShowPageNumbers.GetValueOrDefault(),
                            MarginTop = dbTemplate.MarginTopMm.Value,
                            MarginLeft = dbTemplate.MarginLeftMm.Value,
                            MarginRight = dbTemplate.MarginRightMm.Value,
                            MarginBottom = dbTemplate.MarginBottomMm.Value
                        };
                    }
                }
            }

            return templateInfos;
        }

        public IEnumerable<DocumentFolder> GetDocumentFolderListForPerson(int personId, DocumentsViewModel.DocumentFolders documentFolders)
        {
            return printReportTemplatesRepository.GetDocumentFolderListForPerson(personId, documentFolders);
        }

        public IEnumerable<SequenceInfo> GetEnabledSequenceInfoList()
        {
            return printReportTemplatesRepository.GetEnabledSequenceInfoList();
        }

        public IEnumerable<TransferConfirmType> GetTransferConfirmTypeList(string transferConfirmTypeIds)
        {
            return printReportTemplatesRepository.GetTransferConfirmTypeList(transferConfirmTypeIds);
        }

        public PrintTemplateTransferObject GetHandingOverPerson(int loggedOnPersonId, int? loggedOnPersonNodeId, int objectNodeId)
        {
            return printReportTemplatesRepository.GetHandingOverPerson(loggedOnPersonId, loggedOnPersonNodeId, objectNodeId);
        }

        public PrintTemplateTransferObject GetRecipientPerson(int loggedOnPersonId, int? loggedOnPersonNodeId, int objectNodeId)
        {
            return printReportTemplatesRepository.GetRecipientPerson(loggedOnPersonId, loggedOnPersonNodeId, objectNodeId);
        }

        public PrintTemplateTransferObject GetOriginalPerson(int objectNodeId)
        {
            return printReportTemplatesRepository.GetOriginalPerson(objectNodeId);
        }

        public PrintTemplateTransferObject GetHandingOverOrganization(int objectNodeId)
        {
            return printReportTemplatesRepository.GetHandingOverOrganization(objectNodeId);
        }

        public PrintTemplateTransferObject GetRecipientOrganization(int objectNodeId)
        {
            return printReportTemplatesRepository.GetRecipientOrganization(objectNodeId);
        }

        /// <summary>
        /// The node ids arrive as one string and are passed on unparsed, in whatever format the
        /// repository expects.
        /// </summary>
        public int GetTotalInvolvingObjectsCount(string nodeIds)
        {
            return printReportTemplatesRepository.GetTotalInvolvingObjectsCount(nodeIds);
        }

        public bool IsUsed(int id)
        {
            return printReportTemplatesRepository.IsUsed(id);
        }

        /// <summary>
        /// Delete does no IsUsed check of its own, so callers that must not remove templates in use
        /// have to call IsUsed first.
        /// </summary>
        public void Delete(int id)
        {
            printReportTemplatesRepository.Delete(id);
        }

        public IEnumerable<tblKindLoc> GetBarcodeKinds()
        {
            // The locale comes from the current person rather than a parameter, so the result
            // depends on who is signed in when the call runs.
            return printReportTemplatesRepository.GetBarcodeKinds(Infrastructure.PersonPrincipal.CurrentPerson.LocaleId());
        }
    }
}
