/*
 * Loads and saves the current person's notification preferences and builds the grid and query
 * behind the notification-settings screen. PersonNotificationsModel reads two profile flags when
 * it is constructed and writes them back in Execute. PersonNotificationsSettingsModel creates a
 * PersonNotificationsGrid, whose select callback returns a PersonNotificationsResponse that
 * queries the sections the person may access, plus one extra row with id 0. CustomViewParameters
 * turns each returned row into a SectionTile for the cell view. The remaining classes look up the
 * guest person's id, back the change-password form, carry contact fields, and load a person detail
 * header with not-found and access checks.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Sections;
using Dapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    #region Model
    public class PersonNotificationsModel
    {
        public bool SendNotificationsByEmail { get; set; }

        public bool SendNotificationsByTeams { get; set; }

        /// <summary>
        /// Construction always queries the database, so a new instance already holds the stored
        /// values for the current person until its properties are overwritten.
        /// </summary>
        public PersonNotificationsModel()
        {
            GetNotificationSettings();
        }

        /// <summary>
        /// Saves each flag as 1 or 0 in IntValue. The value-name strings must stay identical to the
        /// ones queried in GetNotificationSettings, or saved choices will not be read back.
        /// </summary>
        public void Execute()
        {
            ProfileValue.InsertOrUpdate(PersonPrincipal.CurrentPersonId,
                "Software\\ALC\\Service Desk\\SendNotificationByEmail", null, SendNotificationsByEmail ? 1 : 0, false);

            ProfileValue.InsertOrUpdate(PersonPrincipal.CurrentPersonId,
                "Software\\ALC\\Service Desk\\SendNotificationByTeams", null, SendNotificationsByTeams ? 1 : 0, false);

        }

        public void GetNotificationSettings()
        {
            using (var scope = ConnectionScope.Get())
            {
                // The query returns bool? so that a missing row gives null. Only rows with
                // [Backup] = 0 count, and the first one wins if there are several. With no row,
                // email notifications default to on.
                SendNotificationsByEmail = scope.Connection.Query<bool?>(@"
                            SELECT IntValue FROM ProfileValue WHERE ValueName=@name and PersonId=@person and [Backup] = 0",
                        new { name = "Software\\ALC\\Service Desk\\SendNotificationByEmail", person = PersonPrincipal.CurrentPersonId },
                        scope.Transaction)
                    .FirstOrDefault() ?? true;

                // Same lookup as above, but with no stored row this flag defaults to off.
                SendNotificationsByTeams = scope.Connection.Query<bool?>(@"
                            SELECT IntValue FROM ProfileValue WHERE ValueName=@name and PersonId=@person and [Backup] = 0",
                    new { name = "Software\\ALC\\Service Desk\\SendNotificationByTeams", person = PersonPrincipal.CurrentPersonId },
                    scope.Transaction)
                    .FirstOrDefault() ?? false;
            }
        }
    }
    #endregion

    #region PersonNotificationsSettingsModel
    public class PersonNotificationsSettingsModel
    {
        public PersonNotificationsGrid grid { get; set; }
        public PersonNotificationsSettingsModel()
        {
            SetGrid();
        }
        /// <summary>
        /// Creates a fresh grid and lets LoadState restore its saved layout. Calling it again
        /// discards the previous grid instance.
        /// </summary>
        public void SetGrid()
        {
            this.grid = new PersonNotificationsGrid();
            grid.LoadState();
        }
    }
    #endregion

    #region PersonNotificationsGrid

    /// <summary>
    /// A single-column grid of section tiles, stored under PROFILE_NAME, with view switching
    /// hidden.
    /// </summary>
    public class PersonNotificationsGrid : WebGrid
    {
        public const string PROFILE_NAME = "Console\\PersonNotificationsList";

        /// <summary>
        /// Both constructors do the same setup. The dictionary argument is not read here.
        /// </summary>
        public PersonNotificationsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            ShowViews = false;
            DeclareColumns();
        }

        public PersonNotificationsGrid() : base(PROFILE_NAME)
        {
            ShowViews = false;
            DeclareColumns();
        }

        public override string GetInitialProfileValue()
        {

            // The literal is the fallback state used only when LoadDefaultStateFromDefaultProfile
            // returns null.
            string hdSecties = LoadDefaultStateFromDefaultProfile()
                               ?? @"#cpp:<State><GridCtrl TreeVisible=/q0/q TreeWidth=/q0/q AutoRefresh=/q0/q AutoRefreshPeriod=/q0/q FindFlags=/q0/q><View View=/qUživatelské nastavení notifikací/q ViewTemplateId=/q-1/q SharedViewId=/q0/q Filter=/q0/q Selected=/q1/q><Column ColumnId=/q1/q Visible=/q1/q Width=/q49/q SortOrder=/q-1/q ValuesFilter=/q0/q //><Column ColumnId=/q0/q Visible=/q1/q Width=/q853/q SortOrder=/q1/q SortAsc=/q1/q ValuesFilter=/q0/q //><Column ColumnId=/q-1/q Visible=/q0/q Width=/q0/q //><//View><//GridCtrl><//State>;";

            return hdSecties;
        }

        public override void DeclareColumns()
        {
            // The only displayed column is the localized section name, rendered through
            // SectionCell. The four data columns below carry the hidden row values that
            // CustomViewParameters reads.
            AddDbColumn(Resources.Localization.Service, ColumnIds.sHdSection, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SectionCell.cshtml",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddDataColumn("iHdSectionId");
            AddDataColumn("LibraryIconId");
            AddDataColumn("TileColor");
            AddDataColumn("TileType");
        }

        /// <summary>
        /// The enum member names double as SQL column names through nameof. sHdSection must match
        /// the alias in PersonNotificationsResponse's query.
        /// </summary>
        public enum ColumnIds
        {
            sHdSection = 0,
            sIcon = 1
        }

        /// <summary>
        /// Evaluates to "sHdSection ASC".
        /// </summary>
        public override string DefaultSortExpression()
        {
            return $"{nameof(ColumnIds.sHdSection)} ASC";
        }

        /// <summary>
        /// Rewrites rowData in place before building the tile. A parsable TileColor such as 255
        /// becomes "#" plus the hex string from GetTileColorHexaString. A parsable LibraryIconId
        /// becomes an icon URL that carries the section-icon cache version as v. After this
        /// rewrite, the (string) casts below read strings. Values that cannot be parsed are left
        /// unchanged.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            int intValue;
            if (rowData["TileColor"] != null)
            {
                if (int.TryParse(rowData["TileColor"]?.ToString(), out intValue))
                    rowData["TileColor"] = "#" + StringExtensions.GetTileColorHexaString(intValue);
            }
            if (rowData["LibraryIconId"] != null)
            {
                if (int.TryParse(rowData["LibraryIconId"]?.ToString(), out intValue))
                {
                    rowData["LibraryIconId"] = UrlHelper.DefaultAction("Icon", "Section", new { id = intValue, v = CacheParams.SectionIcons.Value });
                }
            }
            // Only the section column with a positive id gets a full tile. The extra row (id 0)
            // and any other column fall through to a tile that has just a name.
            if (dbColumn == nameof(ColumnIds.sHdSection))
            {
                // A null id makes the comparison false, so the row is treated like the extra row.
                var hdSectionId = (int?)rowData["iHdSectionId"];
                if (hdSectionId > 0)
                {
                    var output = new Dictionary<string, object>();

                    // A missing TileType falls back to 1.
                    var section = new SectionTile
                    {
                        tile = (string)rowData["LibraryIconId"],
                        color = (string)rowData["TileColor"],
                        isShortcut = false,
                        isRemoved = false,
                        tileType = rowData["TileType"] != null ? (int)rowData["TileType"] : 1,
                        name = (string)rowData[nameof(ColumnIds.sHdSection)]
                    };

                    output.Add("section", section);
                    return output;
                }
            }

            var output2 = new Dictionary<string, object>();
            var section2 = new SectionTile
            {
                name = (string)rowData[nameof(ColumnIds.sHdSection)]
            };
            output2.Add("section", section2);
            return output2;
        }

        /// <summary>
        /// Without a callback model, the response is built from the grid alone.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model = null)
        {
            if (model == null)
            {
                return new PersonNotificationsResponse(this);
            }

            return new PersonNotificationsResponse(model, this);
        }

    }
    #endregion

    #region PersonNotificationsResponse
    public class PersonNotificationsResponse : SelectCallbackResponse
    {

        private const int RequiredRolesForSections = 23;

        public PersonNotificationsResponse(PersonNotificationsGrid grid) : base(grid)
        {

        }

        public PersonNotificationsResponse(CallbackModel model, PersonNotificationsGrid grid) : base(model, grid)
        {

        }

        /// <summary>
        /// Joins localized sections to the distinct section ids that ftHdSectionAccess allows for
        /// the current person. It keeps only sections that are not removed and that are in the
        /// person's locale. It excludes the home-page section and its direct children, but keeps
        /// children when no home-page section exists. UNION then adds a row with id 0, tile type 1
        /// and the bracketed label.
        /// </summary>
        protected override void FormatQuery()
        {
            this._query = @"
                SELECT 
                    hds.iHdSectionId,                       
                    hds.LibraryIconId,
                    hds.TileColor,
                    hds.TileType,
                    '' as sHdSectionIcon,
                    hds.LocalizedSection as sHdSection 
                FROM vHdSectionLoc hds
    JOIN
    (
    SELECT DISTINCT SectionId
    FROM ftHdSectionAccess(@currentUserId, @requiredRoles, 0) tpom 
    ) AS SectionAccess ON SectionAccess.SectionId = hds.iHdSectionId
                WHERE dHdSectionRemoved IS NULL and iHdSectionLocaleId = @currentUserLocaleId
                    AND hds.HomePage != 1 
                    AND (hds.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) or hds.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) is null)
                UNION 
                SELECT 0, 0, 0, 1, '', @allServices";
            _whereParameters.Add("currentUserId", PersonPrincipal.CurrentPersonId, DbType.Int32);
            _whereParameters.Add("currentUserLocaleId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
            // The char-plus-string concatenation wraps the localized text, giving "<" + text +
            // ">".
            _whereParameters.Add("allServices", '<' + Resources.Localization.AllServices + '>', DbType.String);
            _whereParameters.Add("requiredRoles", RequiredRolesForSections, DbType.Int32);
        }
    }
    #endregion

    public class HostModel
    {
        public HostModel()
        {

        }

        public static int GetHostId()
        {
            using (var scope = ConnectionScope.Get())
            {
                // TOP 1 means SingleOrDefault sees at most one row. It returns 0 when no guest
                // person exists.
                int personId = scope.Connection.Query<Int32>("SELECT TOP 1 iPersonId FROM tPerson WHERE bPersonGuest = 1", null, scope.Transaction).SingleOrDefault();

                return personId;
            }
        }
    }

    public class ChangePasswordModel
    {
        [Infrastructure.Attributes.NoTrim]
        public string CurrentPassword { get; set; }

        [Infrastructure.Attributes.NoTrim]
        public string NewPassword { get; set; }

        [Infrastructure.Attributes.NoTrim]
        public string NewPasswordAgain { get; set; }

        private tPerson person { get; set; }

        public ChangePasswordModel()
        {
            // Loads the current person once. IsFromAd depends on this row.
            person = tPerson.Get(PersonPrincipal.CurrentPersonId);
        }

        public bool IsFromAd
        {
            get
            {
                // True whenever sPersonAdGuid holds any non-empty value.
                return !string.IsNullOrEmpty(this.person.sPersonAdGuid);
            }
        }
    }

    /// <summary>
    /// A plain property bag for a person's contact fields, with no behaviour of its own.
    /// </summary>
    public class UserContactsModel
    {
        public string sPerson { get; set; }
        public string sPersonEmail { get; set; }
        public string Email2 { get; set; }
        public string sPersonPhone { get; set; }
        public string Phone2 { get; set; }
        public string sPersonMobile { get; set; }
        public string sPersonCompany { get; set; }
        public string sPersonDepartment { get; set; }
        public string sPersonOffice { get; set; }
        public string sPersonWorkPosition { get; set; }
        public string mPersonContact { get; set; }
        public bool bPersonShared { get; set; }

        public int? liAccountId { get; set; }

        public UserContactsModel()
        {

        }
    }

    #region PersonModel
    public class PersonDetailModel : Detail.DetailBaseModel
    {
        public int? TicketId { get; set; }
        public int? ActId { get; set; }

        /// <summary>
        /// For a null id, id.ToString() yields "". The empty Id is then replaced by the loaded
        /// person's id further down.
        /// </summary>
        public PersonDetailModel(int? id, string tab, int? ticketId, int? actId)
        {
            this.Id = id.ToString();
            EmptyDetailIconName = "person_20_regular";
            EmptyDetailText = Resources.Localization.ChoosePersonYouWantToWorkWith;
            Type = Detail.DetailType.Person;
            Tab = tab;

            TicketId = ticketId;
            ActId = actId;

            var details = PersonDetailsModel.Get(id, ticketId, actId);
            // No matching person yields a 404.
            if (details.PersonDetail == null)
            {
                throw new Infrastructure.CustomHttpException(System.Net.HttpStatusCode.NotFound);

            }
            // A person limited to the requester role may only open people from their own account.
            // Anyone else gets a 403 with the access-denied text.
            if (PersonPrincipal.CurrentPerson.liAccountId != details.PersonDetail.liAccountId && PersonPrincipal.CurrentPerson.IsOnlyRequester())
            {
                throw new Infrastructure.CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessDenied);
            }

            // For example, id null gives Id "", so Id becomes the iPersonId found through ticketId
            // or actId.
            if (string.IsNullOrEmpty(Id))
                this.Id = details.PersonDetail.iPersonId.ToString();

            Name = details.PersonDetail.sPerson;
        }
    }
    #endregion
}
