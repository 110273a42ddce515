using Mimerex.API.AM.Model.Print;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.Objects;
using static Mimerex.API.AM.Model.Print.ObjectsPrintModel;
using TransferConfirmType = Mimerex.API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType;

namespace Mimerex.WebApp.ViewModels
{
    public class PrintObjectPreviewViewModel
    {
        public string Html { get; set; }

        /// <summary>
        /// True if generate document, false if generate PDF
        /// </summary>
        public bool GenerateNewDocument { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Type of selected print template
        /// </summary>
        public PrintTemplateType PrintTemplateType { get; set; }

        /// <summary>
        /// Possibility determine type (based on user choice)
        /// </summary>
        public TransferConfirmType TransferConfirmType { get; set; }

        /// <summary>
        /// Object being transferred from Id
        /// </summary>
        public int SourceObjectId { get; set; }

        /// <summary>
        /// Object where the object will be transferred Id
        /// </summary>
        public int DestinationObjectId { get; set; }

        public PrintPreviewXmlInfo XmlInfo { get; set; }

        public int DocumentFolderId { get; set; }

        /// <summary>
        /// Identifiers of models of nodes used to fill fields with data
        /// </summary>
        public string ObjectIds { get; set; }

        /// <summary>
        /// Object containing the importer user model
        /// </summary>
        public PrintTemplateTransferObject HandingOverUser { get; set; }

        /// <summary>
        /// Model object of the recipient
        /// </summary>
        public PrintTemplateTransferObject RecipientUser { get; set; }

        /// <summary>
        /// Print pagesettings
        /// </summary>
        public PrintPageSettings PageSettings { get; set; }

        public byte? AssetLabelCodeTypeId { get; set; }

        public int? BarcodeSourcePropertyKindId { get; set; }

        public bool OverwriteLabels { get; set; }

        public int PrintTemplateId { get; set; }

        public PrintObjectPreviewViewModel(Models.AM.Objects.ObjectsPrintModel printModel)
        {
            GenerateNewDocument = printModel.GenerateNewDocument;
            Name = printModel.SelectedPrintReportTemplate.Name;
            PrintTemplateType = printModel.SelectedPrintReportTemplate.Type;
            // The user's confirm type is honoured only for transfer confirmation, incident
            // resolution and act history templates; every other template is treated as Import.
            TransferConfirmType = (PrintTemplateType == PrintTemplateType.TransferConfirm ||
                                   PrintTemplateType == PrintTemplateType.IncidentResolution ||
                                   PrintTemplateType == PrintTemplateType.ActHistoryForResolution) ? (TransferConfirmType)printModel.TransferConfirmTypeId : TransferConfirmType.Import;
            // Both the handing-over and receiving users must be set on the print model, as their
            // object ids are read without a null check.
            SourceObjectId = printModel.HandingOverUser.ObjectId;
            DestinationObjectId = printModel.RecipientUser.ObjectId;
            DocumentFolderId = printModel.DocumentFolderId;
            ObjectIds = printModel.NodeIds;
            HandingOverUser = printModel.HandingOverUser;
            RecipientUser = printModel.RecipientUser;
            PageSettings = printModel.SelectedPrintReportTemplate.PageSettings;
            AssetLabelCodeTypeId = printModel.SelectedPrintReportTemplate.AssetLabelCodeTypeId;
            BarcodeSourcePropertyKindId = printModel.SelectedPrintReportTemplate.BarcodeSourcePropertyKindId;
            // Labels are never overwritten when an asset label already exists. Otherwise the
            // user's choice applies only if the overwrite option was offered, and without that
            // option labels are always overwritten.
            OverwriteLabels = !printModel.ExistingAssetLabel && (printModel.OverwriteLabelsOption ? printModel.OverwriteLabels : true);
            PrintTemplateId = printModel.SelectedPrintReportTemplate.Id;
        }
    }
}
