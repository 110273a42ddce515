using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Ticket
{
    public class NewTicketModel
    {
        public NewTicketViewModel ViewModel { get; set; }
        public CustomColumns CustomColumns { get; set; }

        private tHdSection section;

        /// <summary>
        /// Vrací helpdesk sekci vybranou v ref. objektu
        /// </summary>
        public tHdSection Section
        {
            get
            {
                // The section is cached but reloaded whenever the selected section id changes.
                // Sections marked as removed are loaded too.
                if (section == null || section.iHdSectionId != ViewModel.liHdTicketHdSectionId)
                    section = tHdSection.GetWithRemoved(ViewModel.liHdTicketHdSectionId);

                return section;
            }
        }

        /// <summary>
        /// Nastaví (provedoucího/zákazníka) u kterého se už nemusí doplňovat žádná data.
        /// Nastaví te v zadaném ref. objektu [liHdTicketUserPersonId]
        /// </summary>
        public void SetRequesterId(int id)
        {
            // SetShowRequestedFor runs only when the id actually changes, which avoids a lookup
            // when the requester stays the same.
            if (ViewModel.liHdTicketUserPersonId != id)
            {
                ViewModel.liHdTicketUserPersonId = id;
                SetShowRequestedFor();
            }
        }

        
        /// <summary>
        /// Nastaví sekci a zároveň načte SD custom script.
        /// Nastaví se v zadaném ref. objektu [liHdTicketHdSectionId]
        /// </summary>
        public void SetSectionId(int id)
        {
            // The script reloads only on a real section change. LoadJavascript leaves the previous
            // script in place when neither activation applies.
            if (ViewModel.liHdTicketHdSectionId != id)
            {
                ViewModel.liHdTicketHdSectionId = id;
                LoadJavascript(id);
            }
        }

        /// <summary>
        /// Načte SD custom script
        /// </summary>
        public void LoadJavascript(int id)
        {
            if (ActivationHelper.IsSdCustomAppsActivated ||
                ActivationHelper.IsSDAdvancedWorkflowActivated)
            {
                ViewModel.Javascript = sectionRepository.GetJavascriptForSection(id);
            }
        }

        /// <summary>
        /// Slouží k naplnění vlastních polí v tiketu. Aktuálně se hodnoty refrešují v 4 případech:
        /// 1. Při změně sekce.
        /// 2. Při změně nastaveného objektu (pokud je daná sekce na objektu závislá).
        /// 3. Při nastavení zákazníka a daná sekce je na zákazníkovi závislá.
        /// 4. Při nastavení zákazníka a daná sekce ještě interní a zatím není nastaven owner.
        /// </summary>
        public void PrepareCustomColumns(HttpContext context, ModelStateDictionary modelState)
        {
            CustomColumns = new CustomColumns(forNewTicket: true, sectionId: ViewModel.liHdTicketHdSectionId);
            CustomColumns.Values = new List<ColumnValue>();

            string invalidFormatColumns = context.GetParam("custom.InvalidFormat");

            // Type names in the posted JSON are ignored, so the client cannot choose which types
            // get created. The invalid-format list is passed in here as well as being turned into
            // model errors below.
            ViewModel.Columns = NewTicketFormColumnExtended.PrepareCustomColumns(ViewModel.liHdTicketHdSectionId, JsonConvert.DeserializeObject<IEnumerable<NewTicketFormColumnExtended>>(ViewModel.ColumnsJson, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.None }), invalidFormatColumns);

            foreach (var field in ViewModel.Columns.Where(x => x.Custom != null))
                CustomColumns.Values = CustomColumns.Values.Concat(field.Custom.Values);

            // FetchValues runs only after every field's custom values are merged in; values
            // concatenated later would not be read from the request.
            CustomColumns.FetchValues(context, "custom", modelState);

            if (!string.IsNullOrEmpty(invalidFormatColumns))
            {
                string[] invalidFormatValues = invalidFormatColumns.Split(';');

                // The list is read as key/value pairs split on ';', so only even indexes are keys;
                // the bound of Length - 1 skips a trailing odd element. For example "a;x;b;y;"
                // splits into five parts and yields keys "a" and "b".
                for (int i = 0; i < invalidFormatValues.Length - 1; i += 2) // poslední je prázdný řetězec
                {
                    string invalidFormatKey = invalidFormatValues[i];

                    if (invalidFormatValues[i].Contains("_Suggest"))
                        invalidFormatKey = invalidFormatValues[i].Substring(0, invalidFormatValues[i].Length - 8); // Remove "_Suggest" at the end

                    modelState.AddModelError(invalidFormatKey, Localization.InvalidValue);
                }
            }
        }

        public void CheckRequiredColumns(HttpContext context, ModelStateDictionary modelState)
        {
            // Ruční kontrola povinných vlastních polí, protože sémantický model binding nemá v kontextu, s kterou kartou (a tedy jaké vlastní sloupce patří do této karty)
            // tento tiket vytváříme.
            var requiredColumns = ViewModel.Columns.Where(x => x.Required);

            foreach (var requiredColumn in requiredColumns)
            {
                string errorKey = null;

                string fieldNamePrefix = "custom." + requiredColumn.DbColumn.sColumn;

                // The branches are checked in order and only the first match sets the key, so a
                // column reports at most one error. A parameter that is absent (not empty) does
                // not match the empty-string checks.
                if (context.GetParam(fieldNamePrefix + ".Value") == string.Empty)
                {
                    errorKey = fieldNamePrefix + ".Value";
                }
                else if (context.GetParam(fieldNamePrefix) == string.Empty)
                {
                    errorKey = fieldNamePrefix;
                }
                else if (context.GetParam(fieldNamePrefix + ".Value.HasValue") == "false")
                {
                    errorKey = fieldNamePrefix + ".Value";
                }
                else if (context.GetParam(requiredColumn.DbColumn.sColumn) == string.Empty)
                {
                    // The Objects field of the ticket table is shown through an ObjectId input, so
                    // its error is attached there to appear beside that control.
                    if (requiredColumn.DbColumn.sTable == "tHdTicket" && requiredColumn.DbColumn.sColumn == "Objects")
                        errorKey = requiredColumn.DbColumn.sColumn + ".ObjectId";
                    else
                        errorKey = requiredColumn.DbColumn.sColumn;
                }

                if (errorKey != null)
                    modelState.AddModelError(errorKey, Localization.FillInThisField);
            }
        }

        /// <summary>
        /// Načte šablonu tiketu a zinicializuje nastavením uživatelem ovlivnitelných hodnot.
        /// <para>
        /// Načtené hodnoty nejsou pouze stringy, ale i jiné typy jako.
        /// Null je akceptován.
        /// </para>
        /// <para>
        /// Automaticky doplňuje RequestDescription o podpis přihlášeného uživatele.
        /// Dále načte přílohy z šablony, které zkopíruje do nového tiketu.
        /// </para>
        /// </summary>
        public virtual void FillWithDefaultTemplate(
            bool keepSelectedObjects = false,
            int? shortcutTemplateId = null
        )
        {
            // -1 is used when neither a shortcut nor a section default exists; the template calls
            // below then receive -1 as the template id.
            var defaultTemplateId = shortcutTemplateId ?? Section.DefaultTicketTemplateId ?? -1;
            var templateColumns = ticketTemplateService.GetTicketTemplateColumns(defaultTemplateId);

            FillWithTemplate(keepSelectedObjects, defaultTemplateId, templateColumns);
        }

        /// <summary>
        /// nemelo by byt sdilene
        /// </summary>
        protected readonly ISectionService sectionService = new SectionService();
        protected readonly ISectionRepository sectionRepository = new SectionRepository();

        /// <summary>
        /// nemelo by byt sdilene
        /// </summary>
        protected readonly ITicketTemplateService ticketTemplateService = new TicketTemplateService();

        /// <summary>
        /// vyplní already created zazanam [required]
        /// </summary>
        protected void FillWithTemplate(
            bool keepSelectedObjects,
            int defaultTemplateId,
            dynamic templateColumns
        )
        {
            if (templateColumns.sHdTicket != null)
                ViewModel.sHdTicket = templateColumns.sHdTicket;

            // The description is replaced when the template has a notice or when the user has not
            // written anything yet. Text the user already typed survives only when the template
            // has no notice.
            if (templateColumns.mHdTicketNotice != null || string.IsNullOrEmpty(ViewModel.RequestDescription))
            {
                if (templateColumns.DefaultValueHtml != null)
                    ViewModel.RequestDescription = templateColumns.DefaultValueHtml;
                else
                    ViewModel.RequestDescription = templateColumns.mHdTicketNotice;

                if (!string.IsNullOrEmpty(ViewModel.UserSignature))
                {
                    // A line break is added only when the description is empty, so the signature
                    // does not sit at the very top of an empty editor.
                    ViewModel.RequestDescription += (string.IsNullOrEmpty(ViewModel.RequestDescription) ? "<br />" : "") + "<p />" + ViewModel.UserSignature;
                }

                var attachments = ViewModel.RequestDescription;
                // The description is passed both as input and as output, so attachments are
                // rewritten in place. The result is stored before inline images are switched to
                // the temporary upload store.
                tAct.GetAttachmentsNotImagesWithCID(ViewModel.RequestDescription, ViewModel.RequestDescription, new List<tDocument>(), out attachments);
                ViewModel.RequestDescription = attachments;
                ViewModel.RequestDescription = AttachmentHelper.InsertIntextImageTemporaryToHtml(ViewModel.RequestDescription, ViewModel.UniqueUploadId);
            }

            // Template values are fetched from CustomColumns, so PrepareCustomColumns must have
            // run before this point.
            var templateValues = CustomColumns.GetValuesOfTicketTemplate(defaultTemplateId);
            var columns = new List<NewTicketFormColumnExtended>();

            foreach (var column in ViewModel.Columns)
            {
                if (column.DbColumn.sTable == nameof(tHdTicket))
                {
                    switch (column.DbColumn.sColumn)
                    {
                        case nameof(tHdTicket.liHdTicketSlaId):
                            if (templateColumns.liHdTicketSlaId != null)
                                ViewModel.liHdTicketSlaId = int.Parse(templateColumns.liHdTicketSlaId);
                            break;

                        case nameof(tHdTicket.Priority):
                            if (templateColumns.Priority != null)
                                ViewModel.Priority = int.Parse(templateColumns.Priority);
                            break;

                        case nameof(tHdTicket.Impact):
                            if (templateColumns.Impact != null)
                                ViewModel.Impact = int.Parse(templateColumns.Impact);
                            break;

                        case nameof(tHdTicket.Urgency):
                            if (templateColumns.Urgency != null)
                                ViewModel.Urgency = int.Parse(templateColumns.Urgency);
                            break;

                        case nameof(tHdTicket.RelatedAccountId):
                            if (templateColumns.RelatedAccountId != null)
                                ViewModel.RelatedAccountId = int.Parse(templateColumns.RelatedAccountId);
                            break;

                        case nameof(tHdTicket.sHdTicketDeviceCode):
                            if (templateColumns.sHdTicketDeviceCode != null)
                                ViewModel.sHdTicketDeviceCode = templateColumns.sHdTicketDeviceCode;
                            break;

                        default:
                            break;
                    }
                }
                // Nejprve srovnáme dle tabulky, až pak sloupec
                else if (column.DbColumn.sTable == "tHdTicketCust")
                {
                    // SingleOrDefault throws when the template holds more than one value for the
                    // same column. The exception is swallowed, which leaves ValueFromTemplate
                    // unset for that column.
                    try
                    {
                        column.ValueFromTemplate = templateValues.SingleOrDefault(x => x.Column.iColumnId == column.ColumnId)?.Value;
                    }
                    catch { }
                }

                columns.Add(column);
            }

            ViewModel.Columns = columns;

            // The template's objects replace the current selection unless the caller asks to keep
            // it.
            if (!keepSelectedObjects)
                ViewModel.Objects = GetTicketTemplateObjects(defaultTemplateId);

            // impact, urgency a priority
            if (!ViewModel.Priority.HasValue
                && tHdSection.IsShowingImpactOrUrgency(ViewModel.liHdTicketHdSectionId))
            {
                ViewModel.Priority = TicketPriority.PriorityCalculator(
                    ViewModel.Impact ?? tHdTicket.DefaultImpact.iColumnValueId,
                    ViewModel.Urgency ?? tHdTicket.DefaultUrgency.iColumnValueId
                );
            }

            // This runs last and copies the template's files into the upload area identified by
            // UniqueUploadId.
            DIContainerAccessor.Get<ITemporaryDocumentsStore>().CopyFromTemplate(ViewModel.Attachments.UniqueUploadId, defaultTemplateId);
        }

        /// <summary>
        /// Vrací listu objektů z šablony existujícího tiketu
        /// </summary>
        public static string GetTicketTemplateObjects(int ticketTemplateId)
        {
            // The result is a comma-separated list of node ids, for example "12,40".
            return TicketTemplateNode.GetListByTicketTemplateId(ticketTemplateId).Reduce(",", ttn => ttn.NodeId.ToString());
        }

        /// <summary>
        /// Nastaví DNS name v pohledu a aktuální verzi IE jako hidden hodnoty v pohledu.
        /// Nastaví v ref. objektu [sHdTicketDeviceCode | liHdTicketDeviceIe]
        /// </summary>
        protected void PresetDeviceCode()
        {
            // presetneme device code aktualni masiny
            if (string.IsNullOrEmpty(ViewModel.sHdTicketDeviceCode)
                && DbProperty.UseGetHostEntry)
            {
                string host = new HttpContextAccessor().HttpContext.Connection.RemoteIpAddress?.ToString();

                try
                {
                    // When the DNS lookup fails, the raw host from the request is stored instead.
                    ViewModel.sHdTicketDeviceCode = System.Net.Dns.GetHostEntry(host).HostName;
                }
                catch (Exception)
                {
                    ViewModel.sHdTicketDeviceCode = host;
                }
            }
        }

        /// <summary>
        /// Nastaví buď, jestli se má nebo nemá zobrazovat pole [Tiket je za] podle ref. objektu [ViewModel.liHdTicketUserPersonId]
        /// </summary>
        protected void SetShowRequestedFor()
        {
            ViewModel.ShowRequestedFor = tPerson.IsPersonTicketRequesterAuthority(ViewModel.liHdTicketUserPersonId);
        }
    }
}
