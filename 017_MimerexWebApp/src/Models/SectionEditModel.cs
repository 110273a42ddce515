/*
 * Builds the edit form model for a helpdesk section. GetAsync loads the section row and its
 * section-wide notification settings inside one transaction, together with a summary of the shown
 * form columns. Afterwards it adds values for the form: Sharepoint folders, linked asset classes,
 * custom notifications and custom columns, a tile colour in hex, mail connection flags, and masked
 * secrets. GetAsync returns a new instance rather than filling the one it is called on. The list
 * properties build dropdown items on every read, and several of them query the database each time.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Dapper;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models
{
    public class SectionEditModel : tHdSection
    {
        /// <summary>
        /// GetAsync puts this placeholder in place of a non-empty stored mailbox password or client
        /// secret when not in bulk edit, so the form receives the placeholder instead of the stored
        /// value.
        /// </summary>
        public const string KeyUnchangedSentinel = "{*********}";

        /// <summary>
        /// UsedByManyTickets is set only when the section's ticket count is strictly greater than
        /// this, so exactly 100 tickets gives false.
        /// </summary>
        private const int ManyTicketsThreshold = 100;

        public tHdSectionPerson NotificationSettings { get; set; }
        public List<CustomNotification> CustomNotifications { get; set; }
        public bool SectionShortcutCheckbox { get; set; }

        public string TileColorHex { get; set; }
        public string TileColorPicker { get; set; }

        public bool UseEwsOAuth { get; set; }
        public string EwsLogin { get; set; }

        public bool UseMessageFolder { get; set; }
        public bool UseTargetSection { get; set; }
        public List<SuggestDictModel> MyAssetClassesSuggests { get; set; } = new List<SuggestDictModel>();

        public bool UpdateMyAssetClasses { get; set; } = true;
        public CustomColumns CustomCols { get; set; }

        public string ShowedColumnsString { get; set; }

        public string MyAssetClasses { get; set; }

        /// <summary>
        /// Defaults for a new section: notification settings with section id 0, empty custom
        /// notifications and columns, and "-" as the column summary. GetAsync overwrites all of
        /// these for an existing section.
        /// </summary>
        public SectionEditModel()
        {
            NotificationSettings = new tHdSectionPerson { liHdSectionPersonHdSectionId = 0 };
            CustomNotifications = CustomNotification.GetEmptyCustomNotifications();
            CustomCols = new CustomColumns(true, "tHdSectionCust");
            ShowedColumnsString = "-";
            LibraryIconId = 1;
            HomePage = false;

            UserManagerCanReadTickets = true;
        }

        public SharepointFoldersModel SharepointFolders { get; set; }

        public bool UsedByManyTickets { get; set; }

        public bool Popup { get; set; }

        public bool ShowCustomWorkflow { get; set; }


        /// <summary>
        /// Returns null when no section row has this id. The repositories and the form service are
        /// passed in rather than stored, so the model holds no references to them after the call.
        /// </summary>
        public async Task<SectionEditModel> GetAsync(int id, bool isBulkEdit, ITicketRepository ticketRepository,
            INewTicketSectionFormService sectionFormService, IPropertyRepository propertyRepository, CancellationToken cancellationToken)
        {
            SectionEditModel model;
            using (var scope = ConnectionScope.Get())
            {
                // The section row, its notification settings and the column summary are read under
                // one transaction, which is committed only after all three succeed.
                scope.BeginTransaction();

                model = scope.Connection.Query<SectionEditModel>(
                    "select * from tHdSection where iHdSectionId = @SectionId",
                    new { SectionId = id }, scope.Transaction).SingleOrDefault();
                if (model == null) return null;

                // The row with a null person id holds the section-wide settings. SingleOrDefault
                // throws if more than one such row exists.
                model.NotificationSettings = scope.Connection.Query<tHdSectionPerson>(
                    "select * from tHdSectionPerson where liHdSectionPersonHdSectionId = @SectionId and liHdSectionPersonPersonId is null",
                    new { SectionId = id }, scope.Transaction).SingleOrDefault();
                // When no row exists, an empty settings object keeps the section id, so
                // NotificationSettingsDefault and the form never meet a null.
                if (model.NotificationSettings == null)
                    model.NotificationSettings = new tHdSectionPerson { liHdSectionPersonHdSectionId = id };

                model.ShowCustomWorkflow = propertyRepository.ShowCustomWorkflow.Value;

                var columns = await sectionFormService.GetShownColumnsAsync(id, cancellationToken);
                // A request-name column is kept only when its name is shown, and mandatory columns
                // get a trailing asterisk. For example, a mandatory "Subject" and an optional
                // "Note" give "Subject*, Note".
                var result = columns.Where(f => f.SpecificColumnType != SpecificColumnType.RequestName || f.IsNameShown)
                        .Select(x => x.Type == ColumnType.Mandatory ? x.Title + "*" : x.Title);
                model.ShowedColumnsString = string.Join(", ", result);

                // A follow-up request with no target section defaults to this same section.
                if (model.CreateNewFollowingRequest && !model.CreateNewFollowingRequestToSection.HasValue)
                    model.CreateNewFollowingRequestToSection = id;

                scope.CommitTransaction();
            }

            model.SetSharepointFolders();
            model.MyAssetClassesSuggests = GetObjectClasses(id);
            model.CustomNotifications = CustomNotification.GetCustomNotifications(id);
            model.CustomCols = new CustomColumns(id, "tHdSectionCust");
            if (model.TileColor != null)
            {
                // TileColor stores the blue byte highest and red lowest, so the bytes are swapped
                // before formatting. For example, 0xC16A00 is read as R=C1, G=6A, B=00, and the
                // swap gives "#006AC1".
                var tileco = Color.FromArgb((int)model.TileColor);
                var c = Color.FromArgb(tileco.B, tileco.G, tileco.R);
                model.TileColorHex = "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
            }
            else
            {
                // With no stored colour, the most used colour across live sections becomes the
                // default. AllColors returns an empty list when its query fails, and
                // FirstOrDefault then gives null, so the first recommended colour is used instead.
                var firstColor = model.AllColors.FirstOrDefault();
                if (firstColor != null) firstColor.Selected = true;
                // Option values have no leading "#", so one is added here, while the recommended
                // colours already carry it.
                model.TileColorHex = firstColor != null ? "#" + firstColor.Value : model.AllRecommendedColors.First();
                // This reverses the swap above. "#006ac1" gives R=00, G=6A, B=C1, then "C16A00",
                // which is stored as 0xC16A00.
                var color = ColorTranslator.FromHtml(model.TileColorHex);
                string colorHex = color.B.ToString("X2") + color.G.ToString("X2") + color.R.ToString("X2");
                model.TileColor = Int32.Parse(colorHex, NumberStyles.HexNumber);
            }

            // OAuth is chosen only for the Microsoft_Graph_Api type. MicrosoftGraphApi is a
            // separate member and gives Basic.
            model.EwsAuthType = model.MailServerConnectionTypeId == TdMailServerConnectionType.Microsoft_Graph_Api ?
                EwsAuthenticationType.OAuth : EwsAuthenticationType.Basic;

            bool isExchangeConnection = model.MailServerConnectionTypeId == TdMailServerConnectionType.Microsoft_Graph_Api
                    || model.MailServerConnectionTypeId == TdMailServerConnectionType.ElectronicMail;
            bool isGraphApiConnection = model.MailServerConnectionTypeId == TdMailServerConnectionType.MicrosoftGraphApi;

            if (isExchangeConnection || isGraphApiConnection)
            {
                // Outside bulk edit, Microsoft_Graph_Api is rewritten to ElectronicMail while
                // EwsAuthType stays OAuth. LoadEmailMethod has no option for Microsoft_Graph_Api,
                // so this lets the Exchange Server option appear selected.
                if (isExchangeConnection && model.EwsAuthType == EwsAuthenticationType.OAuth && !isBulkEdit)
                {
                    // ms api nezaškrtnuto ale OAUTH
                    model.MailServerConnectionTypeId = TdMailServerConnectionType.ElectronicMail;
                }

                // The login is copied to EwsLogin before the lines below may clear
                // sHdSectionMailboxLogin, so the form still has it.
                model.EwsLogin = model.sHdSectionMailboxLogin;

                // For Graph connections and OAuth, the mailbox login field is cleared in single
                // edit; bulk edit keeps it.
                if (!isBulkEdit && (isGraphApiConnection || model.EwsAuthType == EwsAuthenticationType.OAuth))
                {
                    model.sHdSectionMailboxLogin = null;
                }
            }

            // The checkboxes are derived from stored values: a non-empty message folder, or a
            // positive target section id.
            if (!String.IsNullOrEmpty(model.sHdSectionMessageFolder)) model.UseMessageFolder = true;
            if (model.TargetHdSectionId > 0) model.UseTargetSection = true;

            model.UsedByManyTickets = ticketRepository.GetCountInSection(id) > ManyTicketsThreshold;

            // Bulk edit returns the stored secrets unchanged. Single edit replaces each one with
            // the placeholder, or with null when it is empty.
            if (!isBulkEdit)
            {
                model.sHdSectionMailboxPassword = !string.IsNullOrEmpty(model.sHdSectionMailboxPassword) ? KeyUnchangedSentinel : null;
                model.EwsClientSecret = !string.IsNullOrEmpty(model.EwsClientSecret) ? KeyUnchangedSentinel : null;
            }

            return model;
        }

        /// <summary>
        /// The root folder is set only when the knowledge-base Sharepoint property is enabled,
        /// otherwise it stays null. The section's own folders are always passed through.
        /// </summary>
        public void SetSharepointFolders()
        {
            SharepointFolders = new SharepointFoldersModel()
            {
                RootFolder = DbProperty.KnowledgeBase_Sharepoint_Enabled ? DbProperty.KnowledgeBase_Sharepoint_Path : null,
                SectionFolders = this.KnowledgeSharepointFolders
            };
        }

        /// <summary>
        /// Lists the asset classes linked to the section. The left joins keep a class even when it
        /// has no dictionary text or icon, leaving Name or IconId null. IconId is the lowest icon
        /// among child nodes of that class whose parent node has class 3.
        /// </summary>
        private static List<SuggestDictModel> GetObjectClasses(int sectionId)
        {
            using (var scope = ConnectionScope.Get())
                return scope.Connection.Query<SuggestDictModel>(@"select NodeClassId as [Id], txtText as [Name], null as [Icon], t.IconId as [IconId] 
from HdSectionNodeClassMyAssets SNC 
left join tblDict D on SNC.NodeClassId = D.lintClassId
left join 
(	select o.lintClassId, min(o.lintIconId) IconId
    from tblNode t
        join tblNodeParent np on np.lintParentNodeId = t.intNodeId and np.lintNodeId!=np.lintParentNodeId
        join tblNode o on o.intNodeId = np.lintNodeId
        where t.lintClassId = 3
        group by o.lintClassId) t on t.lintClassId = SNC.NodeClassId
 where HdSectionId = @sectionId", new { sectionId }, scope.Transaction).ToList();
        }

        /// <summary>
        /// Returns true only when every nullable notification flag is unset (null), meaning no default
        /// overrides exist. A flag set to false already makes the result false.
        /// </summary>
        public bool NotificationSettingsDefault()
        {
            // NotificationSettings must not be null here. The constructor and GetAsync both ensure
            // this.
            return !NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketCreated.HasValue && !NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged.HasValue
                && !NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketOpen.HasValue && !NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketPassed.HasValue
                && !NotificationSettings.bHdSectionPersonNotifySolverOnNewMessageReceived.HasValue && !NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketCreated.HasValue
                && !NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged.HasValue
                && !NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen.HasValue && !NotificationSettings.bNotifySolverOnHdTicketReturnedToOperators.HasValue;
        }

        /// <summary>
        /// Runs two queries on every read. The first item is the database default locale labelled
        /// with its code and never marked selected. The enabled locales follow, ordered by code,
        /// and the one matching DefaultLanguageId is selected, so the default locale can appear
        /// twice.
        /// </summary>
        public IEnumerable<SelectListItem> AllEnabledLocales
        {
            get
            {
                using (var scope = ConnectionScope.Get())
                {
                    var systemLocales = scope.Connection.Query(@"
                    select iLocaleId, sLocale from tLocale where bLocaleEnabled=1 order by sLocale
                    ", new { }, scope.Transaction);

                    List<SelectListItem> result = new List<SelectListItem>();

                    int defaultLocaleId = tLocale.GetDefaultDbLocaleId();
                    string mimerexDefaultLanguageCode = scope.Connection.Query<string>("SELECT sLocale FROM tLocale WHERE iLocaleId = @defaultLocaleId",
                        new { defaultLocaleId }, scope.Transaction).FirstOrDefault();

                    result.Add(new SelectListItem
                    {
                        Value = defaultLocaleId.ToString(),
                        Text = string.Format(Resources.Localization.MIMEREXLanguage, mimerexDefaultLanguageCode)
                    });

                    var locales = systemLocales;
                    result.AddRange(locales.Select(locale => new SelectListItem
                    {
                        Selected = DefaultLanguageId == locale.iLocaleId,
                        Value = locale.iLocaleId.ToString(),
                        Text = locale.sLocale
                    }));

                    return result;
                }
            }
        }

        public IEnumerable<SelectListItem> AllTimeZones
        {
            get
            {
                using (var scope = ConnectionScope.Get())
                {
                    string tz = DbProperty.DefaultTimeZone;
                    // FindSystemTimeZoneById throws when the stored default id is not known on the
                    // host, so reading this property fails in that case.
                    TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(tz);
                    string tziName = tzi.DisplayName;

                    List<SelectListItem> result = new List<SelectListItem>();

                    var timeZones = scope.Connection.Query(@"
                    select uid,DisplayName from TimeZone order by DisplayName
                    ", new { }, scope.Transaction);

                    // A single space as the value stands for "use the default time zone". A real
                    // time zone is selected only when DefaultTimeZone equals its uid.
                    result.Add(new SelectListItem
                    {
                        Value = " ",
                        Text = string.Format(Resources.Localization.DefaultTimeZone, tziName)
                    });

                    result.AddRange(timeZones.Select(timeZone => new SelectListItem
                    {
                        Selected = DefaultTimeZone == timeZone.uid,
                        Value = timeZone.uid,
                        Text = timeZone.DisplayName
                    }));
                    return result;
                }
            }
        }

        /// <summary>
        /// GetAsync sets only OAuth or Basic. ModernBasic is never assigned in this code.
        /// </summary>
        public enum EwsAuthenticationType { OAuth, Basic, ModernBasic }
        public EwsAuthenticationType EwsAuthType { get; set; }
        public Mimerex.API.Common.Model.Database.tHdSection ToApiModel()
        {
            var model = Mappers.SD.ServiceMapper.ToApiTHdSection(this);
            return model;
        }
        /// <summary>
        /// The values "0" and "1" are the tile types sent back by the form. string.Format with a
        /// single argument returns the resource text unchanged.
        /// </summary>
        public IEnumerable<SelectListItem> TileTypeChooser
        {
            get
            {
                List<SelectListItem> result = new List<SelectListItem>();
                result.Add(new SelectListItem
                {
                    Value = "0",
                    Text = string.Format(Resources.Localization.Square)
                });

                result.Add(new SelectListItem
                {
                    Value = "1",
                    Text = string.Format(Resources.Localization.RibbonUnderIcon)
                });
                return result;
            }
        }
        public IEnumerable<SelectListItem> LoadEmailMethod
        {
            get
            {
                // Each option is selected by comparing this integer with the enum value of the
                // option. A stored type outside these four selects nothing.
                int selected = MailServerConnectionTypeId;
                return new List<SelectListItem>
                {
                    new SelectListItem
                    {
                        Value = ((int)TdMailServerConnectionType.None).ToString(),
                        Text = Resources.Localization.None3,
                        Selected = selected == (int)TdMailServerConnectionType.None
                    },
                    new SelectListItem
                    {
                        Value = ((int)TdMailServerConnectionType.MicrosoftGraphApi).ToString(),
                        Text = Resources.Localization.MicrosoftGraphApi,
                        Selected = selected == (int)TdMailServerConnectionType.MicrosoftGraphApi
                    },
                    new SelectListItem
                    {
                        Value = ((int)TdMailServerConnectionType.ElectronicMail).ToString(),
                        Text = Resources.Localization.ExchangeServer,
                        Selected = selected == (int)TdMailServerConnectionType.ElectronicMail
                    },
                    new SelectListItem
                    {
                        Value = ((int)TdMailServerConnectionType.ImapServer).ToString(),
                        Text = Resources.Localization.ImapServer,
                        Selected = selected == (int)TdMailServerConnectionType.ImapServer
                    }
                };
            }
        }
        /// <summary>
        /// Groups live sections by tile colour, most used first. The option value is the hex string
        /// without "#", and the option matching this section's TileColor is selected.
        /// </summary>
        public IEnumerable<SelectListItem> AllColors
        {
            get
            {
                List<SelectListItem> result = new List<SelectListItem>();

                // Any exception during the query or mapping is caught, and the list built so far
                // is returned, so callers receive no error.
                try
                {
                    using (var scope = ConnectionScope.Get())
                    {
                        var colors = scope.Connection.Query(@"select TileColor Color, count(TileColor) Usage from tHdSection
                            where dHdSectionRemoved is null
                            group by TileColor
                            order by Usage desc", new { }, scope.Transaction);

                        result.AddRange(colors.Select(type => new SelectListItem
                        {
                            Value = ((int?)(int)type.Color).GetTileColorHexaString(),
                            Text = type.Value,
                            Selected = type.Color == TileColor
                        }));

                        return result;
                    }
                }
                catch
                {
                    return result;
                }
            }
        }

        /// <summary>
        /// A fixed palette of 25 "#rrggbb" strings, built anew on each read. GetAsync uses the
        /// first one when no section colour is in use.
        /// </summary>
        public IEnumerable<string> AllRecommendedColors
        {
            get
            {
                var recommendedColors = new string[] {
                      "#aa40ff", "#7200ac", "#4617b4", "#006ac1", "#2673ec", "#1faeff", "#56c5ff", "#00d8cc",
                      "#00a4a4", "#008287", "#199900", "#00c13f", "#78ba00", "#91d100", "#e1b700", "#f4b300",
                      "#ff981d", "#ff7d23", "#ff2e12", "#ff1d77", "#ff76bc", "#c1004f", "#b01e00", "#ae113d", "#632f00"
                    };
                var result = recommendedColors.ToList();
                return result;
            }
        }
    }
}
