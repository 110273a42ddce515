/*
 * Signs PDFs, produces sequence values and transfer documents, builds the object print model and
 * stores the last choices in the profile.
 */
using Mimerex.WebApp.Models.AM.Objects;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IObjectPrintService
    {
        bool SignPdf(int docId);

        /// <summary>
        /// defaultValue may be omitted and is then null. generateNewDocument is passed alongside
        /// the sequence id.
        /// </summary>
        string GetNextSequenceValue(bool generateNewDocument, int sequenceId, string defaultValue = null);

        API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType GetLastUsedConfirmType(int personId);

        void CreateTansferDocument(API.AM.Model.Print.GeneratePdfModel pdfModel);

        /// <summary>
        /// The object ids arrive as one string, not a list.
        /// </summary>
        ObjectsPrintModel GetObjectPrintModel(string ids, bool isPopup);

        /// <summary>
        /// assetLabel defaults to false when omitted.
        /// </summary>
        void SaveLastSelectedTemplateIdToProfile(ObjectsPrintModel model, bool assetLabel = false);

        void SaveLastSelectedDocumentFolderId(ObjectsPrintModel model);

        string GetPropertyLocalizedName(int? kindId);
    }
}
