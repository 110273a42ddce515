/*
 * Drives a sortable, filterable grid of person records, using a fixed set of display columns plus
 * user and organization custom columns. The constructor declares all columns and then loads saved
 * state. A select callback creates a UsersSelectResponse, whose FormatQuery builds the SQL, swaps
 * the join markers for joins chosen from the active view's visible custom columns, and binds the
 * parameters. While rows render, RowClass picks a CSS class from the disabled, hidden and removed
 * flags. CustomViewParameters feeds the icon and portrait cells from the same row data, so those
 * hidden data columns must stay in the query and in DeclareColumns.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System.Data;

namespace Mimerex.WebApp.Models.Users
{
    /// <summary>
    /// The attribute is given three role names in one comma-separated string; how they are matched
    /// is decided by AccessAuthorize.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager")]
    public class UsersGrid : WebGrid
    {
        /// <summary>
        /// Passed to the base constructor as the grid's profile key; the backslash is escaped, so
        /// the runtime value contains a single backslash.
        /// </summary>
        public const string PROFILE_NAME = "Hd\\PersonListCtrl";

        /// <summary>
        /// Returning true asks the base grid to count the total number of matching items.
        /// </summary>
        public override bool CountTotalItems => true;

        /// <summary>
        /// Highlighting and click-to-URL are enabled before any columns exist.
        /// </summary>
        public UsersGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;

            // LoadState is called only after every column has been declared, so the full column
            // list is in place when stored state is applied.
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Chaining to this() means columns and saved state are set up first, so the showRemoved
        /// value below overrides whatever state was loaded. A null dictionary throws here, and a
        /// missing key leaves ShowRemoved unchanged.
        /// </summary>
        public UsersGrid(Dictionary<string, string> additionalData) : this()
        {
            if (additionalData.ContainsKey("showRemoved"))
            {
                // bool.Parse accepts only "true" or "false" (case-insensitive, surrounding
                // whitespace allowed) and throws FormatException for anything else, such as "1".
                ShowRemoved = bool.Parse(additionalData["showRemoved"]);
            }
        }

        /// <summary>
        /// Returns true unconditionally for this grid.
        /// </summary>
        public override bool EmptyInitialSelect() => true;
        public override string GetInitialProfileValue() => Localization.Hd_PersonListCtrl;

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // Without a callback model the response is built from the grid alone; otherwise the
            // model's request data is passed along as well.
            if (model == null)
                return new UsersSelectResponse(this);

            return new UsersSelectResponse(model, this);
        }

        /// <summary>
        /// The disabled flag takes priority over the other two. A row that is both disabled and
        /// removed gets "user-blocked ". A row that is only hidden gets "grid-ticket-closed ". A
        /// row with no flags set gets an empty string. Each class ends in a space so it can be
        /// joined to other classes.
        /// </summary>
        public override string RowClass(IDictionary<string, object> rowData)
        {
            string result = "";
            // The direct casts require bPersonAccountDisabled and bHidden to be present as
            // non-null booleans in rowData. A null or DBNull value makes the cast throw.
            if ((bool)rowData["bPersonAccountDisabled"])
            {
                result += "user-blocked ";
            }
            else if (rowData["dPersonRemoved"] != null || (bool)rowData["bHidden"])
            {
                result += "grid-ticket-closed ";
            }

            return result;
        }

        /// <summary>
        /// Supplies view data for custom-rendered cells. The icon column gets an icon list, the
        /// three person columns get portrait data, and every other column falls back to the base
        /// implementation.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == nameof(ColumnIds.sPersonIcon))
            {
                var parameters = new Dictionary<string, object>();
                var icons = new List<Tuple<string, string, string>>();

                // Priority here runs removed, then hidden, then disabled, which is the reverse of
                // RowClass. A row that is both disabled and removed is styled "user-blocked" but
                // shows the removed icon.
                if (rowData[nameof(ColumnIds.dPersonRemoved)] != null)
                {
                    // Each tuple holds an icon name, a CSS class and a localized label, in that
                    // order.
                    icons.Add(new Tuple<string, string, string>("dismiss_20_regular", "fabric-icon__red", Localization.Removed));
                }
                else if ((bool)rowData[nameof(ColumnIds.bHidden)])
                {
                    icons.Add(new Tuple<string, string, string>("eye_off_20_regular", "fabric-icon__secondary", Localization.AccountHidden));
                }
                else if ((bool)rowData[nameof(ColumnIds.bPersonAccountDisabled)])
                {
                    icons.Add(new Tuple<string, string, string>("prohibited_20_regular", "fabric-icon__red", Localization.AccountDisabled));
                }
                else
                {
                    // With no flag set, a single all-null tuple is added, so the list always has
                    // exactly one entry.
                    icons.Add(new Tuple<string, string, string>(null, null, null));
                }

                // showText is false, so the cell view receives the icon data with text turned off.
                parameters.Add("showText", false);
                parameters.Add("icons", icons);
                return parameters;
            }

            // Portrait cells need the person id, the display name and the portrait hash. The hash
            // comes from P.* in the query, and the id is a hidden data column.
            if (dbColumn == nameof(ColumnIds.sPerson))
                return PortraitModel.GetPortraitCellData(rowData["iPersonId"], rowData[nameof(ColumnIds.sPerson)], rowData["PersonPortraitHash"]);

            // ManagerPersonId and ManagerPortraitHash are SQL aliases from the self-join on
            // tPerson M. They must keep these names in both FormatQuery and DeclareColumns.
            if (dbColumn == nameof(ColumnIds.Manager))
                return PortraitModel.GetPortraitCellData(rowData["ManagerPersonId"], rowData[nameof(ColumnIds.Manager)], rowData["ManagerPortraitHash"]);

            // Delegate portrait data comes from the self-join alias D in the same way as the
            // manager's.
            if (dbColumn == nameof(ColumnIds.Delegate))
                return PortraitModel.GetPortraitCellData(rowData["DelegatePersonId"], rowData[nameof(ColumnIds.Delegate)], rowData["DelegatePortraitHash"]);

            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Declares, in order, the selection checkbox, the visible database columns with localized
        /// headers, the hidden data columns the row logic reads, the two custom column groups, and
        /// finally sPerson as a data column.
        /// </summary>
        public override void DeclareColumns()
        {
            // The checkbox column is excluded from filtering, centered, and flagged as permanent.
            AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

            // Person, Manager and Delegate use the PortraitCell view, which is fed by the matching
            // branches in CustomViewParameters.
            AddDbColumn<ColumnIds>(Localization.Person, ColumnIds.sPerson, SqlDbType.NVarChar, $"{GridViewsPath}PortraitCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.WorkPhone2, ColumnIds.Phone2, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Email2, ColumnIds.Email2, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Organization, ColumnIds.sAccount, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.ADPath, ColumnIds.sPersonAdPath, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft); 
            AddDbColumn<ColumnIds>(Localization.Manager, ColumnIds.Manager, SqlDbType.NVarChar, $"{GridViewsPath}PortraitCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.PersonalNumber, ColumnIds.sPersonPersonalNumber, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Locale, ColumnIds.sLocale, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Country, ColumnIds.sPersonCountry, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.UsernameForOlderSystems, ColumnIds.SamAccountName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.WorkPhone, ColumnIds.sPersonPhone, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Mobile, ColumnIds.sPersonMobile, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Email, ColumnIds.sPersonEmail, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Office, ColumnIds.sPersonOffice, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Department, ColumnIds.sPersonDepartment, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.WorkPosition, ColumnIds.sPersonWorkPosition, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // The bit columns (hidden, shared, disabled, absence) are declared with SqlDbType.Bit,
            // while dates use DateTime and are right-aligned.
            AddDbColumn<ColumnIds>(Localization.AccountHidden, ColumnIds.bHidden, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.SID, ColumnIds.sPersonSID, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.AccountShared, ColumnIds.bPersonShared, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.AccountDisabled, ColumnIds.bPersonAccountDisabled, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Created, ColumnIds.dPersonCreated, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn<ColumnIds>(Localization.CountryAbbr, ColumnIds.sPersonCountryAbbr, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.City, ColumnIds.sPersonCity, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // The query selects an empty string for this column, so its visible content comes
            // entirely from the icons list built in CustomViewParameters.
            AddDbColumn<ColumnIds>(Localization.Icon, ColumnIds.sPersonIcon, SqlDbType.NVarChar, $"{GridViewsPath}FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.ADCreated, ColumnIds.dPersonAdCreated, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn<ColumnIds>(Localization.AdditionalContacts, ColumnIds.mPersonContact, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.UrgentEmail, ColumnIds.sPersonUrgentEmail, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Removed_1, ColumnIds.dPersonRemoved, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn<ColumnIds>(Localization.OutOfOfficeSince, ColumnIds.OutOfOfficeSince, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn<ColumnIds>(Localization.Delegate, ColumnIds.Delegate, SqlDbType.NVarChar, $"{GridViewsPath}PortraitCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.TimeZone, ColumnIds.TimeZoneName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.DrawsLicense, ColumnIds.LicenceType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.OutOfOfficeUntil, ColumnIds.OutOfOfficeUntil, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn<ColumnIds>(Localization.Absence, ColumnIds.IsOutOfOffice, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.LastImportedFromAD, ColumnIds.ImportAdLastFound, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn<ColumnIds>(Localization.LoginName, ColumnIds.sPersonLogin, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.AccountType, ColumnIds.AccountType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Tenant, ColumnIds.Tenant, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.AutoRepliesOutlook, ColumnIds.AutoRepliesOutlook, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.AutoRepliesStartOutlook, ColumnIds.AutoRepliesStartOutlook, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.AutoRepliesEndOutlook, ColumnIds.AutoRepliesEndOutlook, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            // iPersonId is the row key and is mandatory. CustomViewParameters reads it for the
            // person portrait.
            AddDataColumn("iPersonId", key: true, isMandatory: true);
            // These flags are read with direct casts in RowClass and CustomViewParameters.
            // Dropping any of them from the data columns would break those lookups.
            AddDataColumn("bPersonAccountDisabled");
            AddDataColumn("bHidden");
            AddDataColumn("PersonBehaviorId");
            AddDataColumn("sPersonAdGuid");
            AddDataColumn("dPersonRemoved");
            // The id and hash pairs for the person, manager and delegate are what the three
            // portrait branches of CustomViewParameters read.
            AddDataColumn("PersonPortraitHash");
            AddDataColumn("ManagerPersonId");
            AddDataColumn("ManagerPortraitHash");
            AddDataColumn("DelegatePersonId");
            AddDataColumn("DelegatePortraitHash");
            AddDataColumn("App");
            AddDataColumn("AadAppClientId");
            AddDataColumn("AadAppTenantId");

            // The user group uses PrefixUser and the organization group uses PrefixUserAccount
            // under the Organization label. ReplaceQueryMarks checks these same prefixes to decide
            // which joins to emit.
            AddCustomColumns("tPersonCust", PrefixUser);
            AddCustomColumns("tAccountCust", PrefixUserAccount, Localization.Organization);

            // sPerson is also declared as a data column, in addition to its display column above.
            AddDataColumn("sPerson");
        }

        /// <summary>
        /// Sorts ascending by the person's name column.
        /// </summary>
        public override string DefaultSortExpression()
        {
            return "sPerson ASC";
        }

        /// <summary>
        /// Replaces the two join markers with a LEFT JOIN or with nothing, depending on whether any
        /// custom column with that prefix is visible in ActiveView. For example, if only user
        /// custom columns are visible, the first marker becomes the tPersonCust join and the second
        /// becomes an empty string. If a marker is absent, Replace leaves the text unchanged, and a
        /// null input throws.
        /// </summary>
        public string ReplaceQueryMarks(string orig)
        {
            var result = orig.Replace("[$tPersonCust_CPUSER_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixUser) ? "LEFT JOIN tPersonCust AS CPUSER ON CPUSER.liPersonId = P.iPersonId" : "");
            result = result.Replace("[$tAccountCust_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixUserAccount) ? "LEFT JOIN tAccountCust CUSERACCOUNT ON P.liAccountId = CUSERACCOUNT.liAccountId" : "");

            return result;
        }

        /// <summary>
        /// The callback response that builds and parameterizes the SELECT for this grid.
        /// </summary>
        public class UsersSelectResponse : SelectCallbackResponse
        {
            public UsersSelectResponse(UsersGrid grid) : base(grid) { }

            public UsersSelectResponse(CallbackModel model, UsersGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                _query = $@"SELECT 
    P.*, 
    '' AS {nameof(ColumnIds.sPersonIcon)}, 
    A.{nameof(ColumnIds.sAccount)}, 
    ISNULL(L.sLocale, (
        (SELECT String FROM StringLoc WHERE StringId = 1 AND LocaleId = @currentPersonLocaleId) + ' (' + (SELECT sLocale FROM tLocale WHERE iLocaleId = @defaultLanguageId) + ')'
    )) AS {nameof(ColumnIds.sLocale)},
    M.sPerson {nameof(ColumnIds.Manager)}, 
    M.iPersonId ManagerPersonId, 
    M.PersonPortraitHash ManagerPortraitHash, 
    D.sPerson {nameof(ColumnIds.Delegate)}, 
    D.iPersonId DelegatePersonId, 
    D.PersonPortraitHash DelegatePortraitHash, 
    ISNULL(Z.DisplayName, defZ.DisplayName) {nameof(ColumnIds.TimeZoneName)}, 
    CUSERLIC.LicenceType,
    CASE 
    WHEN P.AzureAdObjectId is not null or P.sPersonAdGuid is not null THEN (select String from StringLoc where StringId = 96 and LocaleId = @currentPersonLocaleId)
    WHEN P.App = 0 and P.AzureAdObjectId is null and P.sPersonAdGuid is null THEN (select String from StringLoc where StringId = 97 and LocaleId = @currentPersonLocaleId)
    WHEN P.App = 1 THEN (select String from StringLoc where StringId = 98 and LocaleId = @currentPersonLocaleId) END AS {nameof(ColumnIds.AccountType)},
    t.[Name] AS {nameof(ColumnIds.Tenant)},
    case when ars.Id is not null and ars.StatusId != 1 then '{Localization.Yes}' else '{Localization.No}' end as {nameof(ColumnIds.AutoRepliesOutlook)},
    ars.ScheduledStart as {nameof(ColumnIds.AutoRepliesStartOutlook)},
    ars.ScheduledEnd as {nameof(ColumnIds.AutoRepliesEndOutlook)}
    {SelectCustomColumns()}
FROM tPerson AS P 
LEFT JOIN tAccount A ON iAccountId = liAccountId 
LEFT JOIN tLocale L ON L.iLocaleId = P.iPersonLocaleId 
LEFT JOIN tPerson M ON M.iPersonId=P.liPersonManagerPersonId 
LEFT JOIN tPerson D ON D.iPersonId = P.liPersonDelegatePersonId 
LEFT JOIN TimeZone Z ON Z.uid = P.TimeZone 
LEFT JOIN TimeZone defZ ON defZ.uid = (SELECT sPropertyValue FROM tProperty WHERE sProperty = '{nameof(Mimerex.API.Common.DbProperty.DefaultTimeZone)}') 
LEFT JOIN vUserLicence CUSERLIC ON P.iPersonId = CUSERLIC.PersonId
LEFT JOIN AzureAdTenant t ON t.id = P.AzureAdTenantId
left join AutomaticRepliesSettings ars on ars.PersonId = P.iPersonId
[$tPersonCust_CPUSER_join$]
[$tAccountCust_join$]
WHERE P.bPersonSystem=0 AND (P.dPersonRemoved IS NULL OR @showRemoved = 1) AND P.bPersonGuest=0 ";

                // The markers must be replaced after the query text is built and before it runs;
                // otherwise the bracketed marker text would stay in the SQL.
                _query = ((UsersGrid)_grid).ReplaceQueryMarks(_query);

                // The parameter names match @showRemoved, @currentPersonLocaleId and
                // @defaultLanguageId in the query text above. ShowRemoved may have been set from
                // the additionalData constructor.
                _whereParameters.Add("showRemoved", _grid.ShowRemoved, DbType.Boolean);
                _whereParameters.Add("currentPersonLocaleId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
                _whereParameters.Add("defaultLanguageId", tLocale.GetDefaultDbLocaleId(), DbType.Int32);
            }
        }

        /// <summary>
        /// Member names act as column ids, SQL aliases and rowData keys through nameof, so renaming
        /// one changes all three. Each member's numeric value comes from its position, so inserting
        /// or removing a member shifts every later value.
        /// </summary>
        public enum ColumnIds
        {
            sPerson,
            Reserved0,
            Reserved1,
            Reserved2,            
            Reserved3,            
            Reserved4,            
            Reserved5,
            Reserved7,
            Reserved8,
            SamAccountName,
            sPersonPhone,
            sPersonMobile,
            sPersonEmail,
            sPersonOffice,
            sPersonDepartment,
            sPersonWorkPosition,
            bHidden,
            bPersonLogin,
            bPersonShared,
            bPersonAccountDisabled,
            dPersonCreated,
            Reserved10,
            Reserved9,
            sPersonIcon,
            Reserved14,
            mPersonContact,
            sPersonUrgentEmail,
            dPersonRemoved,
            Reserved11,
            Reserved12,
            Reserved13,
            sPersonSID,
            sPersonCity,
            sPersonAdPath,
            dPersonAdCreated,
            sPersonCountry,
            sPersonCountryAbbr,
            sLocale,
            OutOfOfficeSince,
            sAccount,
            sPersonPersonalNumber,
            Manager,
            PersonHd,
            PersonFunction,
            Email2,
            Phone2,
            Reserved15,
            Delegate,
            TimeZoneName,
            LicenceType,
            OutOfOfficeUntil,
            IsOutOfOffice,
            ImportAdLastFound,
            sPersonLogin,
            cCheckBoxSelect,
            AccountType,
            Tenant,
            AutoRepliesOutlook,
            AutoRepliesStartOutlook,
            AutoRepliesEndOutlook
        }
    }
}
