/*
 * Creates, edits and deletes email signatures and the service sections they apply to. The int
 * constructor loads a stored signature and prepares its HTML for the editor. Create and Update
 * strip scripts and derive plain text. They save the signature row, then move pasted images out of
 * the temporary store keyed by TempStoreUniqueId and save the rewritten HTML and text again.
 * Finally they write EmailSignatureHdSection links, either one per selected section or one with a
 * null section id. Each of these steps runs in one transaction that is rolled back and rethrown on
 * any exception. Remove deletes the links before the signature, and Validate plus the select-list
 * properties serve the edit form.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;

namespace Mimerex.WebApp.Models
{
    public class SignatureModel
    {
        [Display(ResourceType = typeof(Resources.Localization), Name = "EmailSignature")]
        public string textHtml { get; set; }

        public tEmailSignature Signature { get; set; }

        /// <summary>
        /// New signatures default to personal, and to all services in the property below.
        /// </summary>
        public SignatureSettings SignatureType { get; set; } = SignatureSettings.Personal;

        public SignatureSettings SignatureSectionType { get; set; } = SignatureSettings.AllServices;

        public HdSectionList sectionsGrid { get; set; }

        /// <summary>
        /// Upload id of the temporary image store read by SaveImagesFromStore and
        /// GetPlaintextWithImages. Each constructor takes it from a new AttachmentsModel.
        /// </summary>
        public Guid TempStoreUniqueId { get; set; }

        public bool Popup { get; set; }

        public SignatureModel()
        {
            SetGrid();
            this.TempStoreUniqueId = new AttachmentsModel().UniqueUploadId;
            Popup = false;
        }

        /// <summary>
        /// Builds the section picker with a required-roles value of 7, hides its views and restores
        /// its saved state.
        /// </summary>
        public void SetGrid()
        {
            this.sectionsGrid = new HdSectionList();
            this.sectionsGrid.RequiredRolesForSection = 7;
            this.sectionsGrid.ShowViews = false;
            this.sectionsGrid.LoadState();
        }

        public SignatureModel(int signatureId)
        {
            SetGrid();

            this.Signature = GetSignature(signatureId);
            // Prefers stored HTML and falls back to the plain-text column when the HTML is null or
            // empty.
            textHtml = String.IsNullOrEmpty(Signature.EmailSignatureHtml) ? Signature.mEmailSignatureText : Signature.EmailSignatureHtml;
            if (!string.IsNullOrEmpty(textHtml))
            {
                //oprava výpisu autogenerovaného textu v editoru pro úpravy podpisu
                int firstIndex = textHtml.IndexOf("<a name=\"_MailAutoSig\">");
                if (firstIndex != -1)
                {
                    // For example, "A<a name=\"_MailAutoSig\">B</a>C" first loses its first "</a>"
                    // (4 characters), and the Replace then drops the opening tag, leaving "ABC".
                    int lastIndex = textHtml.IndexOf("</a>");
                    if (lastIndex != -1)
                        textHtml = textHtml[..lastIndex] + textHtml[(lastIndex + 4)..];
                    textHtml = textHtml.Replace("<a name=\"_MailAutoSig\">", "");
                }
                textHtml = "<div style=\"font-family: 'Segoe UI'; font-size: 11pt; color: black;\">" + textHtml + "</div>";
            }

            IEnumerable<tDocument> attachments = tDocument.GetBySignature(Signature.iEmailSignatureId, withContent: false, withEmbeded: true);

            // Attachments are fetched without content but with embedded items, so that in-text
            // images can be placed back into the HTML.
            textHtml = AttachmentHelper.InsertIntextImageToHtml(textHtml, attachments, out attachments);

            // A null person id marks a shared signature, shown as Group.
            if (!Signature.liEmailSignaturePersonId.HasValue)
                SignatureType = SignatureSettings.Group;
            else
                SignatureType = SignatureSettings.Personal;

            this.TempStoreUniqueId = new AttachmentsModel().UniqueUploadId;

            Popup = false;
        }

        #region Services

        /// <summary>
        /// Removes script content before wrapping, and uses the configured service-desk style for
        /// the wrapper div.
        /// </summary>
        public static string AddHtmlTags(string htmlMessage)
        {
            htmlMessage = htmlMessage.StripJavaScript();
            return "<div style=\"" + DbProperty.ServiceDesk_HtmlStyle + "\">" + htmlMessage + "</div>";
        }

        /// <summary>
        /// selectedSections is read only for SelectedService. Each entry must parse as an int,
        /// otherwise int.Parse throws and the whole insert is rolled back.
        /// </summary>
        public void Create(List<string> selectedSections)
        {
            using (var scope = ConnectionScope.Get())
            {
                try
                {
                    scope.BeginTransaction();

                    // Stays null for Group, so the stored signature has no owner.
                    int? personid = null;
                    if (SignatureType == SignatureSettings.Personal)
                    {
                        personid = PersonPrincipal.CurrentPersonId;
                    }

                    tEmailSignature sd = new tEmailSignature();

                    // Sanitizes first, so both the plain text and the HTML are derived from the
                    // script-free markup.
                    textHtml = textHtml.StripJavaScript();

                    sd.liEmailSignaturePersonId = personid;
                    sd.mEmailSignatureText = textHtml.StripHtml().TrimEnd();
                    sd.EmailSignatureHtml = AddHtmlTags(GetFriendlySig());
                    // Signature must already be set, typically by form binding, because its name
                    // is copied from it.
                    sd.sEmailSignature = Signature.sEmailSignature;

                    // Inserting first produces the id that SaveImagesFromStore needs, which is why
                    // the row is then updated a second time.
                    this.Signature.iEmailSignatureId = (int)scope.Connection.Insert(sd, scope.Transaction);

                    //kvuli problemum s bufferem check jestli nejsou obrazky z clipboardu
                    EmailSignatureHdSection section = null;
                    sd.EmailSignatureHtml = tAct.SaveImagesFromStore(sd.EmailSignatureHtml, TempStoreUniqueId, "EmailSignatureId", Signature.iEmailSignatureId, tAct.HtmlObjectType.Signature, sd, null);
                    sd.mEmailSignatureText = tAct.GetPlaintextWithImages(sd.EmailSignatureHtml, TempStoreUniqueId, null).TrimEnd();

                    // Persists the HTML and plain text that were rewritten after the image move.
                    scope.Connection.Update(sd, scope.Transaction);

                    if (SignatureSectionType == SignatureSettings.SelectedService)
                    {
                        for (int i = 0; i < selectedSections.Count; i++)
                        {
                            section = new EmailSignatureHdSection();
                            section.EmailSignatureId = sd.iEmailSignatureId;
                            section.HdSectionId = int.Parse(selectedSections[i]);

                            scope.Connection.Insert(section, scope.Transaction);
                        }
                    }
                    else
                    {
                        section = new EmailSignatureHdSection();
                        section.EmailSignatureId = sd.iEmailSignatureId;
                        // A null section id links the signature to all services.
                        section.HdSectionId = null;

                        scope.Connection.Insert(section, scope.Transaction);
                    }

                    scope.CommitTransaction();
                }
                catch (Exception)
                {
                    // Any failure, including a bad section id, undoes the signature row and its
                    // links before rethrowing.
                    scope.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Requires a loaded signature. An id of 0 means the signature was never saved and throws.
        /// </summary>
        public void Update(List<string> selectedSections)
        {
            if (this.Signature.iEmailSignatureId == 0)
            {
                throw new InvalidOperationException();
            }

            using (var scope = ConnectionScope.Get())
            {
                try
                {
                scope.BeginTransaction();

                int? personid = null;
                if (SignatureType == SignatureSettings.Personal)
                {
                    personid = PersonPrincipal.CurrentPersonId;
                }

                tEmailSignature sd = new tEmailSignature();

                textHtml = textHtml.StripJavaScript();

                sd.iEmailSignatureId = this.Signature.iEmailSignatureId;
                sd.liEmailSignaturePersonId = personid;
                sd.mEmailSignatureText = textHtml.StripHtml().TrimEnd();
                // Unlike Create, the HTML is not passed through AddHtmlTags here.
                sd.EmailSignatureHtml = GetFriendlySig();
                sd.sEmailSignature = this.Signature.sEmailSignature;

                scope.Connection.Update(sd, scope.Transaction);

                // Existing links are deleted and re-inserted, so the selection replaces whatever
                // was stored before.
                scope.Connection.Execute("delete from EmailSignatureHdSection where EmailSignatureId = @signatureId", new { signatureId = this.Signature.iEmailSignatureId }, scope.Transaction);

                //kvuli problemum s bufferem check jestli nejsou obrazky z clipboardu
                EmailSignatureHdSection section = null;
                sd.EmailSignatureHtml = tAct.SaveImagesFromStore(sd.EmailSignatureHtml, TempStoreUniqueId, "EmailSignatureId", Signature.iEmailSignatureId, tAct.HtmlObjectType.Signature, sd, null);
                sd.mEmailSignatureText = tAct.GetPlaintextWithImages(sd.EmailSignatureHtml, TempStoreUniqueId, null).TrimEnd();

                scope.Connection.Update(sd, scope.Transaction);

                if (SignatureSectionType == SignatureSettings.SelectedService)
                {
                    for (int i = 0; i < selectedSections.Count; i++)
                    {
                        section = new EmailSignatureHdSection();
                        section.EmailSignatureId = this.Signature.iEmailSignatureId;
                        section.HdSectionId = int.Parse(selectedSections[i]);

                        scope.Connection.Insert(section, scope.Transaction);
                    }
                }
                else
                {
                    section = new EmailSignatureHdSection();
                    section.EmailSignatureId = this.Signature.iEmailSignatureId;
                    section.HdSectionId = null;

                    scope.Connection.Insert(section, scope.Transaction);
                }

                scope.CommitTransaction();
                }
                catch (Exception)
                {
                    scope.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes links first so that no EmailSignatureHdSection rows keep pointing at the removed
        /// signature. This method does not begin a transaction itself.
        /// </summary>
        public void Remove()
        {
            if (this.Signature.iEmailSignatureId == 0)
            {
                throw new InvalidOperationException();
            }

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute("delete from EmailSignatureHdSection where EmailSignatureId = @signatureId", new { signatureId = this.Signature.iEmailSignatureId }, scope.Transaction);
                scope.Connection.Execute("delete from tEmailSignature where iEmailSignatureId = @signatureId", new { signatureId = this.Signature.iEmailSignatureId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns null when no row has that id.
        /// </summary>
        private tEmailSignature GetSignature(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tEmailSignature>(
                        @"
                        select *
                        from tEmailSignature
                        where iEmailSignatureId = @signatureId
                        ",
                        new { signatureId = id },
                        scope.Transaction
                    ).FirstOrDefault();
            }
        }

        /// <summary>
        /// Turns paragraphs into divs and strips line breaks. For example,
        /// "&lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&lt;/p&gt;\r\n" becomes
        /// "&lt;p&gt;a&lt;br&gt;b&lt;/p&gt;\r\n", then "&lt;div&gt;a&lt;br&gt;b&lt;/div&gt;\r\n",
        /// and finally "&lt;div&gt;a&lt;br&gt;b&lt;/div&gt;". Adjacent paragraphs must be merged
        /// before "&lt;/p&gt;" is replaced. "&lt;p " is handled separately so that paragraph
        /// attributes are kept.
        /// </summary>
        public string GetFriendlySig()
        {
            string s = textHtml.Replace("</p><p>", "<br>");
            s = s.Replace("<p ", "<div ");
            s = s.Replace("<p>", "<div>");
            s = s.Replace("</p>", "</div>");
            s = s.Replace("\r", "");
            s = s.Replace("\n", "");
            return s;
        }

        /// <summary>
        /// Checks both fields before returning, so the form shows every error at once. The error
        /// keys match the bound property paths.
        /// </summary>
        public bool Validate(Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary modelState)
        {
            bool result = true;

            if (this.Signature.sEmailSignature == null || this.Signature.sEmailSignature.Length == 0)
            {
                modelState.AddModelError("Signature.sEmailSignature", Resources.Localization.EnterEmailSignatureName);
                result = false;
            }

            if (this.textHtml == null || this.textHtml.Length == 0)
            {
                modelState.AddModelError("textHtml", Resources.Localization.EnterEmailSignature);
                result = false;
            }

            return result;
        }

        #endregion

        #region Properites

        /// <summary>
        /// True for a fresh form, either with no Signature at all or with one that has not been
        /// inserted yet.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return Signature == null || Signature.iEmailSignatureId == 0;
            }
        }

        /// <summary>
        /// Option values are the enum names, for example "Personal", and the current SignatureType
        /// is pre-selected.
        /// </summary>
        public IEnumerable<SelectListItem> SignatureTypeItems
        {
            get
            {
                return new[]
                {
                    new SelectListItem(Resources.Localization.personal2, Enum.GetName(typeof(SignatureSettings), SignatureSettings.Personal), SignatureType == SignatureSettings.Personal),
                    new SelectListItem(Resources.Localization.groupAdj2, Enum.GetName(typeof(SignatureSettings), SignatureSettings.Group), SignatureType == SignatureSettings.Group)
                };
            }
        }

        public IEnumerable<SelectListItem> SignatureSectionTypeItems
        {
            get
            {
                return new[]
                {
                    new SelectListItem(Resources.Localization.allSections, Enum.GetName(typeof(SignatureSettings), SignatureSettings.AllServices), SignatureSectionType == SignatureSettings.AllServices),
                    new SelectListItem(Resources.Localization.selectedSections, Enum.GetName(typeof(SignatureSettings), SignatureSettings.SelectedService), SignatureSectionType == SignatureSettings.SelectedService)
                };
            }
        }

        /// <summary>
        /// Personal and Group are values for SignatureType. AllServices and SelectedService are
        /// values for SignatureSectionType.
        /// </summary>
        public enum SignatureSettings
        {
            Personal = 1,
            Group = 2,
            AllServices = 3,
            SelectedService = 4,
        }

        #endregion

        /// <summary>
        /// Flat, string-typed view of a signature's id, name, text, owner and types.
        /// </summary>
        public class PersonSignature
        {
            public int? Id { get; set; }
            public string Name { get; set; }
            public string Text { get; set; }
            public string UserId { get; set; }
            public string Type { get; set; }
            public string SectionType { get; set; }
        }
    }
}
