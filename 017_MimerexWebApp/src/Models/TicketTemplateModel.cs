/*
 * Holds the fields of the create and edit screens for a ticket template, and reads and writes the
 * template's rows. Each default value is paired with an Enabled flag, and only enabled, non-empty
 * values are stored as TicketTemplateColumnValue rows. The id constructor calls LoadStuff before
 * FillImpactUrgencyAndPriority, because the list selection reads the loaded values and flags.
 * Validate and ProcessCustomColumns report problems into ModelState. ExecuteNew or ExecuteEdit
 * then writes the template row, the column defaults, linked objects, attachments and custom column
 * values inside one transaction, which is rolled back and rethrown on any exception.
 */
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.SD;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Each stored default is keyed by the id of a tHdTicket or tHdTicketCust column, and the table
    /// of that column decides how the value is read back in LoadStuff.
    /// </summary>
    public class TicketTemplateModel
    {
        public const int RequiredRolesForSections = 7;
        /// <summary>
        /// Set only by LoadStuff; neither ExecuteNew nor ExecuteEdit writes it back to the template
        /// row.
        /// </summary>
        public int? UserId { get; set; }
        /// <summary>
        /// Zero for a new model until ExecuteNew stores the inserted key here. Every helper that
        /// writes child rows reads this id, so it must be set before they run.
        /// </summary>
        public int id { get; set; }
        [Display(Name = "TicketTemplateName", ResourceType = typeof(Localization))]
        public string Name { get; set; }
        [Display(Name = "TicketTemplateDescription", ResourceType = typeof(Localization))]
        public string Description { get; set; }
        [Display(Name = "Service", ResourceType = typeof(Localization))]
        public int SectionId { get; set; }
        public bool TicketNameEnabled { get; set; }
        [Display(Name = "RequestName", ResourceType = typeof(Localization))]
        public string TicketName { get; set; }
        [Display(Name = "RequestNameTemplate", ResourceType = typeof(Localization))]
        public string TicketNameTemplate { get; set; }
        public bool TicketDescriptionEnabled { get; set; }
        [Display(Name = "Description", ResourceType = typeof(Localization))]
        public string TicketDescription { get; set; }
        [Display(Name = "Attachments", ResourceType = typeof(Localization))]
        public AttachmentsModel Attachments { get; set; }
        public Guid UploadGuid { get; set; }
        /// <summary>
        /// Key under which in-text images of the description are saved and read back. File
        /// attachments are read instead under Attachments.UniqueUploadId.
        /// </summary>
        public Guid UniqueUploadId { get; set; }
        public IEnumerable<tDocument> AttachmentList { get; set; }
        /// <summary>
        /// Comma-separated document ids. Only ExecuteEdit uses them, and only when the value is not
        /// null.
        /// </summary>
        public string AttachmentsToDelete { get; set; }
        [Display(Name = "SLA", ResourceType = typeof(Localization))]
        public bool iSlaIdEnabled { get; set; }
        /// <summary>
        /// Stored through ToString, so a null id becomes "" and is not written even when
        /// iSlaIdEnabled is set.
        /// </summary>
        public int? iSlaId { get; set; }
        public bool RelatedAccountIdEnabled { get; set; }
        [Display(Name = "RelatedAccount", ResourceType = typeof(Localization))]
        public int? RelatedAccountId { get; set; }
        public bool sHdTicketDeviceCodeEnabled { get; set; }
        [Display(Name = "DeviceCode", ResourceType = typeof(Localization))]
        public string sHdTicketDeviceCode
        {
            // A value stored on the template always wins. Without one, the client's address is
            // resolved through DNS when DbProperty.UseGetHostEntry is set, and the raw address is
            // used if that lookup throws. When the property is off the result is an empty string.
            get
            {
                if (!String.IsNullOrEmpty(templateDeviceCode))
                    return templateDeviceCode;

                string deviceCode;
                // Needs an active HTTP request, since a new HttpContextAccessor reads the ambient
                // context. A missing remote address gives null, and Dns.GetHostEntry rejects null
                // by throwing, so the catch then returns null.
                var host = new HttpContextAccessor().HttpContext.Connection.RemoteIpAddress?.ToString();

                if (DbProperty.UseGetHostEntry)
                {
                    try
                    {
                        deviceCode = Dns.GetHostEntry(host).HostName;
                    }
                    catch (Exception)
                    {
                        deviceCode = host;
                    }
                }
                else
                    return "";

                return deviceCode;
            }
            set
            {
                templateDeviceCode = value;
            }
        }
        /// <summary>
        /// ExecuteNew and ExecuteEdit persist this field rather than the getter, so a DNS-derived
        /// name is shown but not stored unless it was assigned.
        /// </summary>
        private string templateDeviceCode;
        [Display(Name = "Objects", ResourceType = typeof(Localization))]
        public bool ObjectsEnabled { get; set; }
        public string Objects { get; set; }
        public List<SelectListItem> ImpactList { get; set; }
        [Display(Name = "Impact", ResourceType = typeof(Localization))]
        public bool ImpactEnabled { get; set; }
        public string Impact { get; set; }        
        public List<SelectListItem> UrgencyList { get; set; }
        [Display(Name = "Urgency", ResourceType = typeof(Localization))]
        public bool UrgencyEnabled { get; set; }
        public string Urgency { get; set; }        
        public List<SelectListItem> PriorityList { get; set; }
        [Display(Name = "Priority", ResourceType = typeof(Localization))]
        public bool PriorityEnabled { get; set; }
        public string Priority { get; set; }
        public CustomColumns customCols { get; set; }
        [Display(Name = "Assign", ResourceType = typeof(Localization))]
        public bool SolverPersonIdEnabled { get; set; }
        public int? SolverPersonId { get; set; }
        [Display(Name = "SolverGroup", ResourceType = typeof(Localization))]
        public int? SolverGroupId { get; set; }
        public bool Popup { get; set; }

        /// <summary>
        /// Used for a new template. Every Enabled flag is still false here, so the three lists
        /// preselect the ticket defaults.
        /// </summary>
        public TicketTemplateModel()
        {
            Attachments = new AttachmentsModel();
            UploadGuid = Guid.NewGuid();
            UniqueUploadId = Guid.NewGuid();
            customCols = new CustomColumns(true);
            Popup = false;

            FillImpactUrgencyAndPriority();
        }

        /// <summary>
        /// Loads an existing template by key and then builds the lists from the loaded values.
        /// </summary>
        public TicketTemplateModel(int id)
        {
            this.id = id;
            Attachments = new AttachmentsModel();
            UploadGuid = Guid.NewGuid();
            UniqueUploadId = Guid.NewGuid();
            customCols = new CustomColumns(true);
            Popup = false;
            // Must come before FillImpactUrgencyAndPriority, whose Selected flags depend on
            // Impact, Urgency, Priority and their Enabled flags.
            LoadStuff();
            FillImpactUrgencyAndPriority();
        }

        /// <summary>
        /// Copies the template row, then turns each stored column value back into a field and its
        /// Enabled flag. It also loads linked objects and the name template of the section.
        /// </summary>
        private void LoadStuff()
        {
            using (var scope = ConnectionScope.Get())
            {
                // Expects the template to exist, because its properties are read straight away.
                var ticketTemplate = scope.Connection.Get<TicketTemplate>(id);
                this.Name = ticketTemplate.Name;
                this.UserId = ticketTemplate.UserId;
                this.Description = ticketTemplate.Description;
                this.SectionId = ticketTemplate.HdSectionId;
                this.SolverPersonId = ticketTemplate.SolverId;
                this.SolverGroupId = ticketTemplate.SolverGroupId;
                // A null solver id compares as false, so the flag is set only when at least one id
                // is positive.
                this.SolverPersonIdEnabled = ticketTemplate.SolverId > 0 || ticketTemplate.SolverGroupId > 0;

                this.AttachmentList = tDocument.GetByTicketTemplate(this.id);

                // Each row carries a column id and a default value as text. The column's table and
                // name choose the target field below.
                IEnumerable<TicketTemplateColumnValue> columnValues = scope.Connection.Query<TicketTemplateColumnValue>("SELECT * FROM TicketTemplateColumnValue WHERE TicketTemplateId = @id", new { id = id }, scope.Transaction, true);
                foreach (var ttcv in columnValues)
                {
                    var i = tColumn.GetById(ttcv.ColumnId);
                    // Rows whose column id no longer resolves to a column are skipped.
                    if (i == null)
                        continue;

                    switch (i.sTable)
                    {
                        case "tHdTicket":
                            // A tHdTicket column name not listed here is ignored, whereas an
                            // unknown table throws below.
                            switch (i.sColumn)
                            {
                                case "sHdTicket":
                                    this.TicketName = ttcv.DefaultValue;
                                    this.TicketNameEnabled = true;
                                    break;
                                case "mHdTicketNotice":
                                    // The HTML form of the description is loaded, with in-text
                                    // images put back in, and the plain-text DefaultValue is not
                                    // used.
                                    this.TicketDescription = AttachmentHelper.InsertIntextImageToHtml(ttcv.DefaultValueHtml);
                                    this.TicketDescriptionEnabled = true;
                                    break;
                                case "liHdTicketSlaId":
                                    // int.Parse throws on a non-numeric stored value, which aborts
                                    // the whole load.
                                    this.iSlaId = int.Parse(ttcv.DefaultValue);
                                    this.iSlaIdEnabled = true;
                                    break;
                                case "RelatedAccountId":
                                    this.RelatedAccountId = int.Parse(ttcv.DefaultValue);
                                    this.RelatedAccountIdEnabled = true;
                                    break;
                                case "sHdTicketDeviceCode":
                                    // Writes the backing field, so the stored code overrides the
                                    // DNS lookup in the getter.
                                    this.templateDeviceCode = ttcv.DefaultValue;
                                    this.sHdTicketDeviceCodeEnabled = true;
                                    break;
                                case "Impact":
                                    this.Impact = ttcv.DefaultValue;
                                    this.ImpactEnabled = true;
                                    break;
                                case "Urgency":
                                    this.Urgency = ttcv.DefaultValue;
                                    this.UrgencyEnabled = true;
                                    break;
                                case "Priority":
                                    this.Priority = ttcv.DefaultValue;
                                    this.PriorityEnabled = true;
                                    break;
                            }
                            break;
                        case "tHdTicketCust":
                            // Expects customCols to contain an entry for this column id. The
                            // stored text is converted to that column's SQL type.
                            var col = customCols.Values.Where(col => col.Column.iColumnId == ttcv.ColumnId).FirstOrDefault();
                            col.Value = GetTypedValue(ttcv.DefaultValue, col.Column.DbType);
                            col.ValueEnabled = true;
                            break;
                        default:
                            // Any table other than the two above aborts loading with this
                            // exception.
                            throw new ArgumentException("Edit ticket template: Not supported custom column: " + i.sColumn + ".");
                    }
                }

                // Objects holds the linked node ids joined with a comma. This is the same form
                // that InsertObjects and InsertDeleteObjects split, and the field counts as
                // enabled when it is not empty.
                this.Objects = TicketTemplateNode.GetListByTicketTemplateId(id).Reduce(",", ttn => ttn.NodeId.ToString());
                this.ObjectsEnabled = !String.IsNullOrEmpty(this.Objects);

                this.TicketNameTemplate = API.SD.Ticket.GetTicketNameTemplate(SectionId);
            }
        }

        /// <summary>
        /// Converts a stored default string to the CLR type matching the custom column's SQL type.
        /// Types not listed throw NotSupportedException.
        /// </summary>
        private object GetTypedValue(string val, SqlDbType sqlDbType)
        {
            switch (sqlDbType)
            {
                case SqlDbType.Int:
                    return Int32.Parse(val);
                case SqlDbType.Float:
                    // Parsed with the invariant culture, so "1.5" reads as one and a half in any
                    // UI language.
                    return val.ToDoubleValue(CultureInfo.InvariantCulture.LCID);
                case SqlDbType.NVarChar:
                    return val;
                case SqlDbType.Bit:
                    // Only "-1" counts as true. For example "1" or "True" both give false.
                    return (val == "-1") ? true : false;
                case SqlDbType.DateTime:
                case SqlDbType.Date:
                    return Infrastructure.DateTimeExtensions.GetDateFromUnknownString(val);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the three select lists from the localized column values. When a field is enabled,
        /// the item is selected by comparing the stored value with the id or with the localized
        /// text. When a field is disabled, the ticket default is selected instead.
        /// </summary>
        private void FillImpactUrgencyAndPriority()
        {
            ImpactList = new List<SelectListItem>();
            IEnumerable<tColumnValue> impacts = tColumn.LocalizedValues(tColumn.GetId("Impact", "tHdTicket"));
            var defaultImpact = tHdTicket.DefaultImpact;
            foreach (var i in impacts)
            {
                var item = new SelectListItem();
                item.Text = i.LocalizedColumnValue;
                item.Value = i.iColumnValueId.ToString();
                // For example a stored Impact of "2" selects the item whose id is 2, and a stored
                // value equal to an item's localized text also selects it. If Impact is enabled
                // but null, no item is selected.
                item.Selected = (this.ImpactEnabled && (this.Impact == i.iColumnValueId.ToString() || this.Impact == i.LocalizedColumnValue))
                              || (!this.ImpactEnabled && i.iColumnValueId == defaultImpact.iColumnValueId);
                ImpactList.Add(item);
            }

            UrgencyList = new List<SelectListItem>();
            var defaultUrgency = tHdTicket.DefaultUrgency;
            IEnumerable<tColumnValue> urgencies = tColumn.LocalizedValues(tColumn.GetId("Urgency", "tHdTicket"));
            foreach (var i in urgencies)
            {
                var item = new SelectListItem();
                item.Text = i.LocalizedColumnValue;
                item.Value = i.iColumnValueId.ToString();
                item.Selected = (this.UrgencyEnabled && (this.Urgency == i.iColumnValueId.ToString() || this.Urgency == i.LocalizedColumnValue))
                              || (!this.UrgencyEnabled && i.iColumnValueId == defaultUrgency.iColumnValueId);
                UrgencyList.Add(item);
            }

            PriorityList = new List<SelectListItem>();
            var defaultPriority = tHdTicket.DefaultPriority;
            IEnumerable<tColumnValue> priorities = tColumn.LocalizedValues(tColumn.GetId("Priority", "tHdTicket"));
            foreach (var i in priorities)
            {
                var item = new SelectListItem();
                item.Text = i.LocalizedColumnValue;
                item.Value = i.iColumnValueId.ToString();
                item.Selected = (this.PriorityEnabled && (this.Priority == i.iColumnValueId.ToString() || this.Priority == i.LocalizedColumnValue))
                              || (!this.PriorityEnabled && i.iColumnValueId == defaultPriority.iColumnValueId);
                PriorityList.Add(item);
            }
        }

        /// <summary>
        /// Creates a new template. id is assigned from the insert, and every later step in the
        /// transaction hangs its rows off that id.
        /// </summary>
        public void ExecuteNew()
        {
            TicketTemplate ticketTemplate = new TicketTemplate();
            ticketTemplate.Name = this.Name;
            ticketTemplate.Description = this.Description;
            ticketTemplate.HdSectionId = this.SectionId;
            // Templates created here always have Planning set to false.
            ticketTemplate.Planning = false;

            // When the solver is disabled the ids are left at the TicketTemplate defaults.
            if (SolverPersonIdEnabled)
            {
                ticketTemplate.SolverId = this.SolverPersonId;
                ticketTemplate.SolverGroupId = this.SolverGroupId;
            }

            // A null description stays null.
            this.TicketDescription = this.TicketDescription?.StripJavaScript(true);

            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                try
                {
                    // The key returned by Insert is cast to int and stored in id before any helper
                    // runs, since each helper writes this.id.
                    this.id = (int)scope.Connection.Insert<TicketTemplate>(ticketTemplate, scope.Transaction);

                    // Each call writes a row only when its flag is set and its value is not empty.
                    // The description row also gets its HTML and images saved.
                    this.InsertSystemColumn(TicketNameEnabled, "sHdTicket", TicketName);
                    this.InsertSystemColumn(TicketDescriptionEnabled, "mHdTicketNotice", TicketDescription);
                    this.InsertSystemColumn(iSlaIdEnabled, "liHdTicketSlaId", this.iSlaId.ToString());
                    this.InsertSystemColumn(RelatedAccountIdEnabled, "RelatedAccountId", this.RelatedAccountId.ToString());
                    // The backing field is saved, not the getter, so no DNS-derived name reaches
                    // the database.
                    this.InsertSystemColumn(sHdTicketDeviceCodeEnabled, "sHdTicketDeviceCode", this.templateDeviceCode);
                    this.InsertSystemColumn(ImpactEnabled, "Impact", this.Impact);
                    this.InsertSystemColumn(UrgencyEnabled, "Urgency", this.Urgency);
                    this.InsertSystemColumn(PriorityEnabled, "Priority", this.Priority);
                    this.InsertObjects();

                    // Runs after id is set, because each stored file is saved against this
                    // template id.
                    SaveAttachmentsFromStore();


                    var ticketSection = tHdSection.Get(SectionId);

                    // The section's columns for the user are combined with the remaining columns
                    // of the section type. Together they decide which custom column names get
                    // values.
                    var newColumns = tHdSection.AllColumnsForUser(SectionId, (int)ticketSection.Type.id);
                    var otherColumns = tHdSection.AllColumnsOthers(newColumns.Select(x => x.iColumnId), (int)ticketSection.Type.id);
                    var allColumns = newColumns.Concat(otherColumns);

                    var customColNames = new List<string>();

                    foreach (var col in allColumns)
                    {
                        switch (col.sTable)
                        {
                            case "tHdTicket":
                                // tHdTicket columns were already written by InsertSystemColumn
                                // above.
                                continue;
                            case "tHdTicketCust":
                                customColNames.Add(col.sColumn);
                                break;
                            default:
                                // Any other table throws here, which triggers the rollback below.
                                throw new ArgumentException(String.Format("New ticket template: Not supported custom column: {0}.", col.sColumn));
                        }
                    }

                    // customCols writes its values under this id, so it must be assigned first.
                    this.customCols.Id = this.id;
                    this.customCols.InsertValuesForTicketTemplate(customColNames);

                    scope.CommitTransaction();
                }
                catch (Exception)
                {
                    // The transaction is undone and the original exception is rethrown to the
                    // caller.
                    scope.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts one default-value row for a tHdTicket column. It does nothing when the field is
        /// disabled or the value is null or empty.
        /// </summary>
        private void InsertSystemColumn(bool enabled, string columnName, string value)
        {
            using (var scope = ConnectionScope.Get())
            {
                if (enabled && !String.IsNullOrEmpty(value))
                {
                    var columnId = tColumn.GetByTableName(columnName, "tHdTicket").iColumnId;
                    var ttcv = new TicketTemplateColumnValue { TicketTemplateId = this.id, ColumnId = columnId, DefaultValue = value };

                    // The description is stored twice. Its HTML has images saved from the upload
                    // store under UniqueUploadId and is wrapped in a div with the configured
                    // style. Plain text with images is then derived from that HTML.
                    if (columnName == "mHdTicketNotice")
                    {
                        value = value.StripJavaScript(true);
                        ttcv.DefaultValueHtml = @"<div style=""" + DbProperty.ServiceDesk_HtmlStyle + @""">" + tAct.SaveImagesFromStore(value, this.UniqueUploadId, "TicketTemplateId", this.id, tAct.HtmlObjectType.Template, ttcv) + "</div>";
                        ttcv.DefaultValue = tAct.GetPlaintextWithImages(ttcv.DefaultValueHtml, this.UniqueUploadId);
                    }

                    // The row is inserted before its embedded images are linked below.
                    scope.Connection.Insert<TicketTemplateColumnValue>(ttcv, scope.Transaction);

                    if (columnName == "mHdTicketNotice")
                    {
                        // Documents referenced as in-text images in the saved HTML are tied to
                        // this template and flagged as embedded. This is what lets the edit path
                        // find and delete them later.
                        var cids = AttachmentHelper.GetIntextImgCIDsFromHtml(ttcv.DefaultValueHtml);
                        if (cids.Any())
                        {
                            var q = "update tDocument set TicketTemplateId=@templateId, EmbededImage=1 where iDocumentId in @documentIds";
                            scope.Connection.Execute(q, new { templateId = ttcv.TicketTemplateId, documentIds = cids }, scope.Transaction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates one node link for each non-empty numeric entry in Objects. For example "3,,x,5"
        /// links 3 and 5. A repeated entry such as "3,3" calls Create once for each occurrence.
        /// </summary>
        private void InsertObjects()
        {
            if (this.ObjectsEnabled && !String.IsNullOrEmpty(this.Objects))
                foreach (var id in this.Objects.Split(','))
                {
                    var numId = 0;
                    if (!String.IsNullOrEmpty(id) && Int32.TryParse(id, out numId))
                        TicketTemplateNode.Create(this.id, numId);
                }
        }

        private void SaveAttachmentsFromStore()
        {
            using (ConnectionScope.Get()) // needed when saving documents
            {
                Attachments?.Validate();
                ITemporaryDocumentsStore store = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
                // Files are looked up by the attachments' upload id. Each one is saved as a
                // template attachment under this.id.
                var files = store.GetFiles(Attachments.UniqueUploadId);
                foreach (Guid guid in files.Keys)
                {
                    files[guid].SaveAttachments(tAct.HtmlObjectType.Template, this.id);
                }
            }
        }

        /// <summary>
        /// Adds errors for a name over 255 characters, a name already used by another template, an
        /// empty name, and a missing section. All checks run, so several errors can be reported
        /// together.
        /// </summary>
        public void Validate(ModelStateDictionary ModelState)
        {
            if (Name?.Length > 255)
                ModelState.AddModelError("Name", string.Format(Localization.StringMaxLength, string.Empty, 255));
            using (var scope = ConnectionScope.Get())
            {
                // The model's own id is excluded, so editing template 7 without renaming it does
                // not count itself as a duplicate.
                var sql = $"select count(*) cnt from TicketTemplate where Name = @name and id <> @id";
                var cnt = scope.Connection.Query<int>(sql, new { name = Name, id = id }, transaction: scope.Transaction).FirstOrDefault();
                if (cnt > 0)
                    ModelState.AddModelError("", Localization.TemplateNameAlreadyUsed);
                if (string.IsNullOrEmpty(Name))
                    ModelState.AddModelError("Name", Localization.EnterTicketTemplateName);
                // Catches the unset default of 0 as well as any negative id.
                if (SectionId < 1)
                    ModelState.AddModelError("SectionId", Localization.ChooseHdSection);
            }
        }

        /// <summary>
        /// Reads and checks the posted custom column values. Any exception from these two calls is
        /// discarded, and the errors in InvalidFormat are reported afterwards.
        /// </summary>
        public void ProcessCustomColumns(ModelStateDictionary ModelState, HttpContext HttpContext)
        {
            try
            {
                this.customCols.FetchValues(HttpContext, "customCols", ModelState);
                this.customCols.ValidateValues(HttpContext, "customCols");
            }
            catch
            {
            }
            if (!String.IsNullOrEmpty(customCols.InvalidFormat))
            {
                // InvalidFormat is read as semicolon-separated pairs, and only even positions are
                // used as field names. For example "Col_Suggest;x" splits into two parts, the loop
                // runs once for index 0, and the error goes to "Col".
                var temp = customCols.InvalidFormat.Split(';');
                for (int i = 0; i < temp.Length - 1; i += 2)
                {
                    var column = temp[i];
                    // Whenever "_Suggest" appears anywhere in the name, the last 8 characters are
                    // cut off, which is that suffix when it ends the name.
                    if (temp[i].Contains("_Suggest"))
                        column = temp[i].Substring(0, temp[i].Length - 8);
                    ModelState.AddModelError(column, Localization.InvalidValue);
                }
                // A general error is also added, with no field name, whenever any column was
                // reported.
                ModelState.AddModelError("", Localization.InvalidFormat);
            }
        }

        /// <summary>
        /// Updates an existing template inside one transaction. Each default is inserted, updated
        /// or deleted to match its flag and value, and objects, attachments and custom values are
        /// synced.
        /// </summary>
        public void ExecuteEdit()
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                try
                {
                    TicketTemplate ticketTemplate = scope.Connection.Get<TicketTemplate>(id, scope.Transaction);
                    ticketTemplate.Name = this.Name;
                    ticketTemplate.Description = this.Description;
                    ticketTemplate.HdSectionId = this.SectionId;

                    if (SolverPersonIdEnabled)
                    {
                        ticketTemplate.SolverId = this.SolverPersonId;
                        ticketTemplate.SolverGroupId = this.SolverGroupId;
                    }
                    else
                    {
                        // Unlike ExecuteNew, a disabled solver clears both stored ids.
                        ticketTemplate.SolverId = null;
                        ticketTemplate.SolverGroupId = null;
                    }

                    scope.Connection.Update<TicketTemplate>(ticketTemplate, scope.Transaction);

                    this.InsertUpdateDeleteSystemColumn(TicketNameEnabled, "sHdTicket", TicketName);
                    // The description takes its own path because its HTML, plain text and embedded
                    // image documents must be kept in step.
                    this.InsertUpdateDeleteNoticeColumn(TicketDescriptionEnabled, "mHdTicketNotice", TicketDescription);
                    this.InsertUpdateDeleteSystemColumn(iSlaIdEnabled, "liHdTicketSlaId", this.iSlaId.ToString());
                    this.InsertUpdateDeleteSystemColumn(RelatedAccountIdEnabled, "RelatedAccountId", this.RelatedAccountId.ToString());
                    this.InsertUpdateDeleteSystemColumn(sHdTicketDeviceCodeEnabled, "sHdTicketDeviceCode", this.templateDeviceCode);
                    this.InsertUpdateDeleteSystemColumn(ImpactEnabled, "Impact", this.Impact);
                    this.InsertUpdateDeleteSystemColumn(UrgencyEnabled, "Urgency", this.Urgency);
                    this.InsertUpdateDeleteSystemColumn(PriorityEnabled, "Priority", this.Priority);
                    // Adds and removes node links as a set difference against the stored links.
                    this.InsertDeleteObjects();

                    SaveAttachmentsFromStore();
                    if (AttachmentsToDelete != null)
                    {
                        // Runs after the new uploads are saved. Only documents belonging to this
                        // template are removed.
                        DeleteAttachments(AttachmentsToDelete);
                    }


                    var ticketSection = tHdSection.Get(SectionId);

                    var newColumns = tHdSection.AllColumnsForUser(SectionId, (int)ticketSection.Type.id);
                    var otherColumns = tHdSection.AllColumnsOthers(newColumns.Select(x => x.iColumnId), (int)ticketSection.Type.id);
                    var allColumns = newColumns.Concat(otherColumns);

                    var customColNames = new List<string>();

                    foreach (var col in allColumns)
                    {
                        switch (col.sTable)
                        {
                            case "tHdTicket":
                                continue;
                            case "tHdTicketCust":
                                customColNames.Add(col.sColumn);
                                break;
                            default:
                                throw new ArgumentException("Edit ticket template: Not supported custom column: " + col.sColumn + ".");
                        }
                    }

                    this.customCols.Id = this.id;
                    // Unlike ExecuteNew, custom values are inserted, updated or deleted to match
                    // what was posted.
                    this.customCols.InsertUpdateDeleteValuesForTicketTemplate(customColNames);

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
        /// Brings one stored default in line with the posted value. A missing row is inserted, an
        /// existing row gets its DefaultValue updated, and a disabled or empty field deletes the
        /// row. For example, iSlaIdEnabled with a null iSlaId passes "" and so removes any stored
        /// SLA.
        /// </summary>
        private void InsertUpdateDeleteSystemColumn(bool enabled, string columnName, string value)
        {
            using (var scope = ConnectionScope.Get())
            {
                var columnId = tColumn.GetByTableName(columnName, "tHdTicket").iColumnId;
                var ttcv = scope.Connection.Query<TicketTemplateColumnValue>("select * from TicketTemplateColumnValue where TicketTemplateId = @id and ColumnId = @columnId", new { id = id, columnId = columnId }, scope.Transaction, true).FirstOrDefault();

                if (enabled && !String.IsNullOrEmpty(value))
                {
                    if (ttcv is null)
                        InsertSystemColumn(enabled, columnName, value);
                    else
                    {
                        ttcv.DefaultValue = value;
                        scope.Connection.Update<TicketTemplateColumnValue>(ttcv, scope.Transaction);
                    }
                }
                else
                {
                    if (ttcv != null)
                        scope.Connection.Delete<TicketTemplateColumnValue>(ttcv, scope.Transaction);
                }
            }
        }

        /// <summary>
        /// Syncs the description row. Unlike the other fields there is no empty check here, so an
        /// enabled but empty description with no row falls through to InsertSystemColumn, which
        /// writes nothing.
        /// </summary>
        private void InsertUpdateDeleteNoticeColumn(bool enabled, string columnName, string value)
        {
            using (var scope = ConnectionScope.Get())
            {
                var columnId = tColumn.GetByTableName(columnName, "tHdTicket").iColumnId;
                var ttcv = scope.Connection.Query<TicketTemplateColumnValue>("select * from TicketTemplateColumnValue where TicketTemplateId = @id and ColumnId = @columnId", new { id = id, columnId = columnId }, scope.Transaction, true).FirstOrDefault();
                if (enabled)
                {
                    if (ttcv is null)
                        InsertSystemColumn(enabled, columnName, value);
                    else
                    {
                        value = value.StripJavaScript(true);
                        // The HTML is rebuilt from the posted value and its images are saved under
                        // UniqueUploadId. The plain text is derived again, so both forms match
                        // before the update.
                        ttcv.DefaultValueHtml = @"<div style=""" + DbProperty.ServiceDesk_HtmlStyle + @""">" + tAct.SaveImagesFromStore(value, this.UniqueUploadId, "TicketTemplateId", ttcv.TicketTemplateId, tAct.HtmlObjectType.Template, ttcv) + "</div>";
                        ttcv.DefaultValue = tAct.GetPlaintextWithImages(ttcv.DefaultValueHtml, this.UniqueUploadId);

                        var cids = AttachmentHelper.GetIntextImgCIDsFromHtml(ttcv.DefaultValueHtml);

                        if (cids.Any())
                        {
                            var q = "update tDocument set TicketTemplateId=@templateId, EmbededImage=1 where iDocumentId in @documentIds";
                            // Newly referenced in-text images are linked to the template and
                            // flagged as embedded before the row is updated.
                            scope.Connection.Execute(q, new { templateId = ttcv.TicketTemplateId, documentIds = cids }, scope.Transaction);
                        }

                        scope.Connection.Update<TicketTemplateColumnValue>(ttcv, scope.Transaction);
                    }
                }
                else
                {
                    if (ttcv != null)
                    {
                        // When the description is turned off, every embedded image document of the
                        // template is deleted before the row itself.
                        var q = $"delete from tDocument where TicketTemplateId = @templateId and EmbededImage = 1";
                        scope.Connection.Execute(q, new { templateId = ttcv.TicketTemplateId }, scope.Transaction);
                        scope.Connection.Delete<TicketTemplateColumnValue>(ttcv, scope.Transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Syncs linked objects as a set difference. For example, posted "3,5" against stored {3,4}
        /// inserts 5 and deletes 4. When the field is off, every stored link is deleted. Posted
        /// entries that are empty or not numeric are skipped.
        /// </summary>
        private void InsertDeleteObjects()
        {
            // A null Objects counts as no posted ids. Entries that do not parse as integers are
            // dropped.
            var postedObjects = this.Objects?.Split(',').Where(o => Int32.TryParse(o, out _)).Select(o => Int32.Parse(o)) ?? new List<int>();
            var oldObjects = TicketTemplateNode.GetListByTicketTemplateId(id).Select(ttn => ttn.NodeId);

            var toInsert = !ObjectsEnabled ? (new List<int>()) : postedObjects.Except(oldObjects);
            var toDelete = ObjectsEnabled ? oldObjects.Except(postedObjects) : oldObjects;

            foreach (int objId in toInsert)
                TicketTemplateNode.Create(id, objId);
            // Receives the full delete set. When the field is off, that set is every stored link.
            TicketTemplateNode.DeleteNodes(id, toDelete);
        }

        /// <summary>
        /// Deletes the listed documents of this template. An empty list returns before any database
        /// call.
        /// </summary>
        private void DeleteAttachments(string attchs)
        {
            List<int> ids = attchs.ToIntList(',');
            if (ids.Count() == 0)
                return;

            using (var scope = ConnectionScope.Get())
            {
                // The TicketTemplateId filter limits deletion to this template's documents, so ids
                // from another template are left untouched.
                scope.Connection.Execute("delete from tDocument where TicketTemplateId = @id and iDocumentId in @documentIds", new { id = id, documentIds = ids }, scope.Transaction);
            }
        }
    }
}
