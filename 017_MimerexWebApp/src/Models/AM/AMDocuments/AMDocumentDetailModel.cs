/*
 * Sets up the outer detail shell for a document: the icon and prompt text used when nothing is
 * chosen, the tab to open, and a title made of IdNumber and Name joined by a space. A null id
 * gives an empty Id string, skips the lookup and leaves Name empty.
 */
using System;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentDetailModel : DetailBaseModel
    {

        public AMDocumentDetailModel(int? id, string tab, IAMDocumentService documentService)
        {
            Id = id.ToString();
            EmptyDetailIconName = "document_folder_20_regular";
            EmptyDetailText = Localization.ChooseObjectYouWantToWorkWith;
            Type = DetailType.Document;
            Tab = tab;

            if (id.HasValue)
            {
                tblDocument document = documentService.GetById(id.Value);
                Name = document.IdNumber + " " + document.Name;
            }
            else
            {
                Name = "";
            }
        }
    }
}
