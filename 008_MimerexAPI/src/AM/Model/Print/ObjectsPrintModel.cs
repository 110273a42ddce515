using System;
using System.Collections.Generic;
using Mimerex.Context;

namespace Mimerex.API.AM.Model.Print
{
    public class ObjectsPrintModel
    {
        /// <summary>
        /// The values are distinct bits, although FlagList stores them one by one.
        /// </summary>
        public enum Flag
        {
            Notice = 1,
            History = 2,
            OwnProp = 4,
            InheritedProp = 8,
            Children = 0x10,
            OwnInfo = 0x20,
            InheritedInfo = 0x40,
            SpecialInfo = 0x80,
            ObjectNameInfo = 0x100,
            Responsibility = 0x200,
            // The parts of a handover protocol 007 prints (bits of their own, after the ones above).
            HandingOverUserSign = 0x400,
            HandingOverOrganization = 0x800,
            HandingOverUserName = 0x1000,
            IssueDate = 0x2000,
            RecipientUserSign = 0x4000,
            RecipientUserName = 0x8000,
            RecipientOrganization = 0x10000
        }

        /// <summary>
        /// Distinct bit values 1, 2 and 4.
        /// </summary>
        public enum TransferConfirmType
        {
            Paper = 1,
            Web = 2,
            ElectronicPen = 4,
            // An asset confirmation's protocol made with a template other than the change reports
            // (017 AssetConfirmationService); no row names it: a bit that collides with none.
            Internal = 128,
            /// <summary>
            /// A protocol the service makes on its own (007's returned-asset notice); the next bit.
            /// </summary>
            Automatically = 8,
            // The web app's print dialog choices; the next bits.
            PdfOnly = 16,
            ElectronicFormDraft = 32,
            ElectronicFormFinal = 64,
            // The print preview's send and save choices; no row names them: bits that collide with none.
            AttachmentSending = 1024,
            FileSaving = 2048,
            // The web app's print result and preview names: paper signature and signing on the web
            // by the rows' other names; the rest bits that collide with none above.
            PaperSignature = Paper,
            Electronic = Web,
            Import = 256,
            Export = 512,
            ElectronicHandover = 4096,
            // The print preview's own-request confirmation (electronic pen signing); no row or code gives it: a bit that collides with none.
            OwnRequest = 8192
        }

        public enum AssetCodeType
        {
            QrCode = 1,
            Barcode = 2
        }

        public enum PrintTemplateRootNodeType
        {
            None = 0,
            Report = 1,
            Device = 2
        }

        public enum AssetRelationship
        {
            AssetEntrustedForUse = 1, // Pripomoček predan v uporabo
            OtherEntrustedAsset = 2
        }

        public enum CheckRequiredResult
        {
            AllPresent = 0,
            AllMissing = 1,
            SomeMissing = 2,
            AllDiscardedOrBinned = 3,
            SomeDiscardedOrBinned = 4
        }

        public enum PrintTemplateType
        {
            Null = 0,
            General = 1,
            TransferInner = 2,
            TransferInnerSummary = 3,
            TransferOuter = 4,
            ReturnInner = 5,
            AssetLabel = 6,
            /// <summary>
            /// The protocol of returned assets that 007 sends; the next number.
            /// </summary>
            HandoverProtocol = 7,
            // Template types the web app's print dialog names; the next numbers.
            SummaryProtocol = 8,
            SituationPlan = 9,
            TransferListWithSignatureTemplate = 10,
            // Template types the web app's print controller and preview name; the label type by
            // its other name, the rest the next numbers.
            AssetLabelTemplate = AssetLabel,
            DocumentTemplate = 11,
            EHandoverTemplate = 12,
            TransferConfirm = 13,
            IncidentResolution = 14,
            ActHistoryForResolution = 15,
            // Types the print preview view and the asset confirmation name; the next numbers.
            ElectronicHandoverForms = 16,
            InventoryAudit = 17,
            Accounting = 18,
            ReportWithChangesAndIntToAndExt = 19,
            ReportWithChangesAndExtFrom = 20,
            ReportWithComponentChanges = 21
        }
      
        public int PrintReportTemplateId { get; set; }

        public DateTime IssueDate { get; set; }

        public DateTime TransferDate { get; set; }

        public string PrintReportTemplateName { get; set; }

        public ObjectsPrintModel.PrintTemplateType PrintReportTemplateType { get; set; }

        public string DocumentNumber { get; set; }

        public int PersonId { get; set; }

        public string PersonName { get; set; }

        public string Text { get; set; }

        public List<Flag> FlagList { get; set; }

        public string NodeIds { get; set; }

        public PrintTemplateTransferObject HandingOverUser { get; set; }

        public PrintTemplateTransferObject RecipientUser { get; set; }

        public PrintTemplateTransferObject HandingOverOrganization { get; set; }

        public PrintTemplateTransferObject RecipientOrganization { get; set; }

        public PrintTemplateTransferObject OriginalUser { get; set; }

        public byte? AssetLabelCodeTypeId { get; set; } // Tip kode

        public int? BarcodeSourcePropertyKindId { get; set; }

        public bool OverwriteLabels { get; set; } // Nadomestni izpis, ali se opozorilo o že zapisanih etiketah ignorira

        public bool WithoutChildrenNodes { get; set; }  // brez potomcev

        /// <summary>
        /// The keys are the placeholder names read by ReplaceVariables for "Model". Adding a
        /// duplicate key would throw. Dates use the current culture's short date format.
        /// RecipientUser and HandingOverUser must be non-null. The signature keys are absent
        /// because those placeholders are left unchanged.
        /// </summary>
        public Dictionary<string, string> GetData()
        {
            return new Dictionary<string, string>() {
                {"DocumentNumber",DocumentNumber},
                {"TransferDate",TransferDate.ToString("d")},
                {"IssueDate",IssueDate.ToString("d")},
                {"Text",Text},
                {"CreatedByPerson",PersonName},
                {"Receiver.Name",RecipientUser.Name},
                {"Receiver.PersonalNumber",RecipientUser.PersonalNumber},
                {"Receiver.Location",RecipientUser.Location},
                {"Originator.Name",HandingOverUser.Name},
                {"Originator.PersonalNumber",HandingOverUser.PersonalNumber},
                {"Originator.Location",HandingOverUser.Location},
            };
        }
    }
}
