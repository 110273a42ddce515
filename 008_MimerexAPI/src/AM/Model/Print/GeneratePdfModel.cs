/*
 * Carries the settings of a PDF generation request as plain settable properties with no logic:
 * document number, date and text, source and destination object ids, target folder, HTML to
 * render, page settings, template type and id, and option flags.
 */
using System;

namespace Mimerex.API.AM.Model.Print
{
    public class GeneratePdfModel
    {

        public DateTime IssuedDate { get; set; }

        public string DocumentNumber { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Nullable, so a request may name no source object; DestinationObjectId works the same
        /// way.
        /// </summary>
        public int? SourceObjectId { get; set; }

        public int? DestinationObjectId { get; set; }

        public int DocumentFolderId { get; set; }

        public bool GenerateNewDocument { get; set; }

        public int GeneratedDocumentId { get; set; }

        public int TransferConfirmType { get; set; }

        public string Html { get; set; }

        public int CreatorId { get; set; }

        public bool Invalidated { get; set; }

        public string ObjectIds { get; set; }

        public string HandingOverUserName { get; set; }

        public string RecipientUserName { get; set; }

        public ObjectsPrintModel.PrintTemplateType PrintTemplateType { get; set; }

        public PrintPageSettings PageSettings { get; set; }

        public bool OverwriteLabels { get; set; } // Nadomestni izpis, ali se opozorilo o že zapisanih etiketah ignorira

        public int PrintTemplateId { get; set; }

    }
}
