/*
 * Builds the view data for one asset-management document's detail page and supplies related
 * helpers. The constructor loads the document, then its folder, converts the issue date to the
 * user's local time and reads the document kind. For transfer protocols it also reads the
 * confirmation type, and folder delete and change rights are loaded only on request. The header
 * model wraps the detail model with a partial view path and a link to the document. The static
 * type-to-label and type-to-icon maps are shared with the suggestion model, and the permission
 * helper emits an SQL join fragment that limits documents to readable folders.
 */
using System;
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Database;
using Mimerex.API.AM.Model.Print;
using static Mimerex.API.AM.Model.Print.ObjectsPrintModel;


namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentDetailInfoModel
    {
        /// <summary>
        /// The documentFolderService field initializer runs before this body, so the service is
        /// ready here. When the id finds no document, only Document and DocumentFolder are set, and
        /// both stay null.
        /// </summary>
        public AMDocumentDetailInfoModel(Int32 id, IAMDocumentService documentService, bool loadPersmissions = false)
        {
            Document = documentService.GetById(id);
            DocumentFolder = Document != null ? documentFolderService.GetFolderById(Document.DocumentFolderId) : null;
            if (Document != null)
            {
                if (Document.IssuedDate.HasValue)
                    Document.IssuedDate = Document.IssuedDate.Value.ToUserLocal();
                DocumentType = (AMDocumentTypes)Document.lintDocumentKindId;
                if (DocumentType == AMDocumentTypes.TransferProtocol)
                    ConfirType = (ObjectsPrintModel.TransferConfirmType)Document.TransferConfirmTypeId;
                if (loadPersmissions)
                {
                    // Rights stays null unless loadPersmissions is true, so views must check it
                    // before use.
                    Rights = new DocumentFolderRight
                    {
                        CanDelete = documentFolderService.UserHasRightToDelete(Document.DocumentFolderId, PersonPrincipal.CurrentPersonId),
                        CanModify = documentFolderService.UserHasRightToChange(Document.DocumentFolderId, PersonPrincipal.CurrentPersonId)
                    };
                }
            }
        }

        private IDocumentFolderService documentFolderService = new DocumentFolderService();
        public DocumentFolder DocumentFolder { get; set; }
        public tblDocument Document { get; set; }

        public AMDocumentTypes DocumentType { get; set; }

        /// <summary>
        /// Joins IdNumber and Name with a space and truncates to 20 characters plus
        /// Localization.Dots. For example, "INV-0001 Office chair supplier" has 30 characters, so
        /// the result is its first 20 characters followed by the dots.
        /// </summary>
        public String Name
        {
            get
            {
                String s = Document.IdNumber + " " + Document.Name;
                return s?.Length > 20 ? s.Substring(0, 20) + Localization.Dots : s;     
            }
        }

        public DocumentFolderRight Rights { get; set; }
        public ObjectsPrintModel.TransferConfirmType ConfirType { get; set; }

        /// <summary>
        /// Any value not listed, including unknown integers cast to the enum, gets the general
        /// document label.
        /// </summary>
        public static String GetTypeName(AMDocumentTypes type)
        {
            switch (type)
            {
                case AMDocumentTypes.Invoice:
                    return Localization.Invoice;
                case AMDocumentTypes.TransferProtocol:
                    return Localization.TransferProtocol;
                case AMDocumentTypes.Certificate:
                    return Localization.Certificate;
                case AMDocumentTypes.LicenseAgreement:
                    return Localization.LicenseAgreement;
                case AMDocumentTypes.Contract:
                    return Localization.Contract;
                case AMDocumentTypes.DeliveryNote:
                    return Localization.DeliveryNote;
                case AMDocumentTypes.AssetLabel:
                    return Localization.AssetLabel;
                default:
                    return Localization.GeneralDocument;
            }
        }
        /// <summary>
        /// Returns icon names, with the same fallback rule as GetTypeName.
        /// </summary>
        public static String GetTypeIcon(AMDocumentTypes type)
        {
            switch (type)
            {
                case AMDocumentTypes.Invoice:
                    return "currency_dollar_euro_20_regular";
                case AMDocumentTypes.TransferProtocol:
                    return "people_swap_20_regular";
                case AMDocumentTypes.Certificate:
                    return "document_ribbon_20_regular";
                case AMDocumentTypes.LicenseAgreement:
                    return "script_20_regular";
                case AMDocumentTypes.Contract:
                    return "handshake_20_regular";
                case AMDocumentTypes.DeliveryNote:
                    return "box_checkmark_20_regular";
                case AMDocumentTypes.AssetLabel:
                    return "qr_code_20_regular";
                default:
                    return "document_text_20_regular";
            }
        }
    }

    public class AMDocumentDetailHeaderModel : DetailBaseHeaderInfoModel
    {
        public AMDocumentDetailInfoModel AMDocumentDetail { get; set; }

        /// <summary>
        /// Reads model.Document.id, so the model must hold a loaded document.
        /// </summary>
        public AMDocumentDetailHeaderModel(AMDocumentDetailInfoModel model)
        {
            this.Path = "~/Views/AM/Document/Detail/_Header.cshtml";
            this.AMDocumentDetail = model;
            this.Url = UrlHelper.Action("Index", "AMDocument", new { id = model.Document.id });
        }
    }

	public class AMDocumentsTypeModel
	{
		public Int32 Id { get; set; }

		public string Name { get; set; }

		public Boolean HasNumberSequence { get; set; }
	}

	public class SuggestDocumentModel
	{
		public Int32 Id { get; set; }
		public String Name { get; set; }
		public Int32 Type { get; set; }
		public String Icon {  get; set; }

		/// <summary>
		/// The type is cast straight to AMDocumentTypes, so a number with no matching member gets
		/// the default document icon.
		/// </summary>
		public SuggestDocumentModel(Int32 id, String name, Int32 type) 
		{
			Id = id;
			Name = name;
			Type = type;
			Icon = AMDocumentDetailInfoModel.GetTypeIcon((AMDocumentTypes)type);
		}
	}

	public class AMDocumentsPermissionHelper
	{
		public string RightsJoin(bool leftJoin = false)
		{
			string s = leftJoin ? "left" : "";
			if (!PersonPrincipal.CurrentPerson.IsAMAdmin())
			{
				// A read right comes either directly through PersonId or through a role the person
				// belongs to. Distinct collapses duplicate grants so that documents are not
				// repeated.
				s += @" join (
			    		select distinct
					    dfr.DocumentFolderId,
					    coalesce(dfr.PersonId,rp.liRolePersonPersonId) PersonId
			    		from DocumentFolderRight dfr
					    left join tRolePerson rp on rp.liRolePersonRoleId=dfr.RoleId
		    		where dfr.CanRead=1
		    ) dr on dr.DocumentFolderId=amdoc.DocumentFolderId and dr.PersonId=@personId";
			}
			else
				s = "";
			
			return s;
		}
	}
}
