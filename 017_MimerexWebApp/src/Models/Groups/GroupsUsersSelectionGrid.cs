/*
 * Lists people and groups side by side in one multi-select grid. The constructors set the
 * ShowOnlyWithEmails flag before DeclareColumns, because that flag picks the column set.
 * GroupsUsersSelectResponse then builds a SQL UNION: one half holds active person rows, the other
 * holds role rows with nulls in the person columns. Both halves are filtered by ShowGuest and
 * ShowOnlyWithEmails. ReplaceQueryMarks swaps the bracketed join markers for custom-table joins,
 * or for nothing, depending on which custom columns ActiveView shows. OnInitialSelect writes both
 * flags back out so they can be parsed again by the dictionary constructor.
 */
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure.Attributes;
using System;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Groups
{
    [AccessAuthorize(Roles = "Administrator, SettingsManager, SectionAdmin, SolverTeam")]
    public class GroupsUsersSelectionGrid : GroupsSelectionGrid
    {
        /// <summary>
        /// Members are read through nameof as column names. The Name, Type and Tenant members in
        /// particular must match the aliases the query gives its columns, since rowData and the
        /// sort expression are keyed by those strings.
        /// </summary>
        public enum ColumnIds
        {
            /// <summary>
            /// Values count up from this explicit zero in declaration order. Inserting or
            /// reordering a member shifts the numeric value of every member after it.
            /// </summary>
            Empty = 0,
            Name,
            sPersonLogin,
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
            mPersonContact,
            sPersonUrgentEmail,
            dPersonRemoved,
            sPersonSID,
            sPersonCity,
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
            Empty2,
            Delegate,
            TimeZoneName,
            LicenceType,
            OutOfOfficeUntil,
            IsOutOfOffice,
            sDesc,
            sAdPath,
            AdDistributionGroup,
            sRoleAdGuid,
            DistributionEmail,
            dLastImport,
            dAdCreated,
            iRoleId,
            Type,
            Tenant,
        }

        /// <summary>
        /// Both public constructors pass this profile name to the base. The protected constructor
        /// takes its name from the caller instead.
        /// </summary>
        public const string PROFILE_NAME = "Hd\\GroupsUsersSelectionCtrl";

        /// <summary>
        /// When false, the person half of the query gets the extra condition P.bPersonGuest = 0.
        /// The role half is not affected either way.
        /// </summary>
        public bool ShowGuest { get; set; }
        /// <summary>
        /// When true, only Name, Type and Tenant are declared as visible columns, and the custom
        /// columns are skipped. Both query halves are also narrowed to entries that have an email,
        /// or a member with one.
        /// </summary>
        public bool ShowOnlyWithEmails { get; set; }

        /// <summary>
        /// Flags come from string entries of the dictionary. A missing key, or a value
        /// bool.TryParse rejects (for example "yes"), yields false. "True", "true" and "False"
        /// parse case-insensitively.
        /// </summary>
        public GroupsUsersSelectionGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            bool flag;
            // The && chain short-circuits, so flag is read only after a successful TryParse. This
            // must run before DeclareColumns, because DeclareColumns branches on
            // ShowOnlyWithEmails.
            ShowOnlyWithEmails = (additionalData.ContainsKey("showOnlyWithEmails") && bool.TryParse(additionalData["showOnlyWithEmails"], out flag)) && flag;
            DeclareColumns();
            Mode = WebGrid.SelectMode.Multi;
            LoadState();

            bool showGuestResult;
            // ShowGuest is read only by OnInitialSelect and the query builder, not by
            // DeclareColumns, so assigning it after LoadState does not change the declared
            // columns.
            ShowGuest = additionalData.ContainsKey("showGuest") && bool.TryParse(additionalData["showGuest"], out showGuestResult) && showGuestResult;
        }

        /// <summary>
        /// With the defaults, guests are excluded and the full column set is declared.
        /// ShowOnlyWithEmails is assigned before DeclareColumns for the same reason as in the
        /// dictionary constructor.
        /// </summary>
        public GroupsUsersSelectionGrid(bool showGuest = false, bool showOnlyWithEmails = false) : base(PROFILE_NAME)
        {
            ShowOnlyWithEmails = showOnlyWithEmails;
            DeclareColumns();
            LoadState();
            Mode = WebGrid.SelectMode.Multi;
            ShowGuest = showGuest;
        }

        /// <summary>
        /// Unlike the public constructors, this one neither declares columns nor loads state.
        /// ShowGuest and ShowOnlyWithEmails keep their default of false.
        /// </summary>
        protected GroupsUsersSelectionGrid(string name) : base(name)
        {
            Mode = WebGrid.SelectMode.Multi;
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_GroupsUsersSelection_StateString;
        }

        /// <summary>
        /// bool.ToString gives "True" or "False". bool.TryParse in the dictionary constructor
        /// accepts both under the same keys, so the flags survive a round trip through these
        /// parameters.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["showGuest"] = ShowGuest.ToString();
            response.AdditionalParameters["showOnlyWithEmails"] = ShowOnlyWithEmails.ToString();
        }

        /// <summary>
        /// A null model builds the response from the grid alone. Otherwise the callback model is
        /// passed along with the grid.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            return model == null
                ? new GroupsUsersSelectResponse(this)
                : new GroupsUsersSelectResponse(model, this);
        }

        /// <summary>
        /// Supplies the extra view data for the PortraitCell template declared on the Name column.
        /// Every other column falls through to the base implementation.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn,
            IDictionary<string, object> rowData)
        {
            if (dbColumn == nameof(ColumnIds.Name))
            {
                // Group rows select null as iPersonId, so the last argument is false for them and
                // true for person rows. iPersonId and PersonPortraitHash are available here
                // because DeclareColumns adds them as data columns in both modes.
                return PortraitModel.GetPortraitCellData(rowData["iPersonId"],
                    rowData[nameof(ColumnIds.Name)], rowData["PersonPortraitHash"], false,
                    rowData["iPersonId"] != null);
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Name, Type and Tenant are always declared. The blocks guarded by ShowOnlyWithEmails add
        /// everything else that is visible. The AddDataColumn calls run in both modes, so the
        /// values read by CustomViewParameters are present whichever column set is shown.
        /// </summary>
        public override void DeclareColumns()
        {
            AddDbColumn<ColumnIds>(Localization.GroupPerson, ColumnIds.Name, SqlDbType.NVarChar,
                "~/Views/Shared/Grid/Cells/PortraitCell.cshtml",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Type, ColumnIds.Type, SqlDbType.NVarChar, null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Tenant, ColumnIds.Tenant, SqlDbType.NVarChar, null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // Skipped in email-only mode, leaving the person detail columns undeclared even though
            // the query still selects them.
            if (!ShowOnlyWithEmails)
            {
                AddDbColumn<ColumnIds>(Localization.WorkPhone2, ColumnIds.Phone2, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.Email2, ColumnIds.Email2, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.Organization, ColumnIds.sAccount, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.Manager, ColumnIds.Manager, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.PersonalNumber, ColumnIds.sPersonPersonalNumber, SqlDbType.NVarChar,
                    null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.Locale, ColumnIds.sLocale, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.Country, ColumnIds.sPersonCountry, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.LoginName, ColumnIds.sPersonLogin, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.WorkPhone, ColumnIds.sPersonPhone, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.Mobile, ColumnIds.sPersonMobile, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.Email, ColumnIds.sPersonEmail, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.Office, ColumnIds.sPersonOffice, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.Department, ColumnIds.sPersonDepartment, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.WorkPosition, ColumnIds.sPersonWorkPosition, SqlDbType.NVarChar,
                    null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                // bHidden is declared here as a visible Bit column and again below as a data
                // column. The data column is added in both modes, while this one is not added in
                // email-only mode.
                AddDbColumn<ColumnIds>(Localization.AccountHidden, ColumnIds.bHidden, SqlDbType.Bit, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.SID, ColumnIds.sPersonSID, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.AccountShared, ColumnIds.bPersonShared, SqlDbType.Bit, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.AccountDisabled, ColumnIds.bPersonAccountDisabled, SqlDbType.Bit,
                    null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                // Date columns use gccfAlignRight, unlike the text and Bit columns around them,
                // which align left.
                AddDbColumn<ColumnIds>(Localization.Created, ColumnIds.dPersonCreated, SqlDbType.DateTime, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                AddDbColumn<ColumnIds>(Localization.CountryAbbr, ColumnIds.sPersonCountryAbbr, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.City, ColumnIds.sPersonCity, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.AdditionalContacts, ColumnIds.mPersonContact, SqlDbType.NVarChar,
                    null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.UrgentEmail, ColumnIds.sPersonUrgentEmail, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.Removed_1, ColumnIds.dPersonRemoved, SqlDbType.DateTime, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                AddDbColumn<ColumnIds>(Localization.OutOfOfficeSince, ColumnIds.OutOfOfficeSince, SqlDbType.DateTime,
                    null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                AddDbColumn<ColumnIds>(Localization.Delegate, ColumnIds.Delegate, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.TimeZone, ColumnIds.TimeZoneName, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.DrawsLicense, ColumnIds.LicenceType, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.OutOfOfficeUntil, ColumnIds.OutOfOfficeUntil, SqlDbType.DateTime,
                    null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                AddDbColumn<ColumnIds>(Localization.Absence, ColumnIds.IsOutOfOffice, SqlDbType.Bit, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            }


            // These plain data columns carry row values without a visible column. They are added
            // outside the email-only checks, so they are present in both modes.
            AddDataColumn("iPersonId");
            AddDataColumn("PersonPortraitHash");
            AddDataColumn(nameof(ColumnIds.bPersonAccountDisabled));
            AddDataColumn(nameof(ColumnIds.bHidden));
            AddDataColumn("PersonBehaviorId");
            AddDataColumn("sPersonAdGuid");


            if (!ShowOnlyWithEmails)
            {
                // The PrefixUser and PrefixUserAccount prefixes given here are the ones
                // ReplaceQueryMarks checks on ActiveView. Whether any of these custom columns is
                // visible decides whether the tPersonCust and tAccountCust joins enter the query.
                AddCustomColumns("tPersonCust", PrefixUser);
                // The Localization.Organization argument is passed only for the tAccountCust
                // columns, not for the tPersonCust ones.
                AddCustomColumns("tAccountCust", PrefixUserAccount, Localization.Organization);
                // sDesc, sAdPath, AdDistributionGroup, sRoleAdGuid and DistributionEmail are
                // expected to come from the R.* role columns. sAdPath, dLastImport and dAdCreated
                // are aliased explicitly in both query halves.
                AddDbColumn<ColumnIds>(Localization.Description, ColumnIds.sDesc, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.ADPath, ColumnIds.sAdPath, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.AdDistributionGroup, ColumnIds.AdDistributionGroup, SqlDbType.Bit,
                    null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.AdGuid, ColumnIds.sRoleAdGuid, SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.EmailOfDistributionGroup, ColumnIds.DistributionEmail,
                    SqlDbType.NVarChar, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn<ColumnIds>(Localization.LastImportedFromAD, ColumnIds.dLastImport, SqlDbType.DateTime,
                    null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                AddDbColumn<ColumnIds>(Localization.ADCreated, ColumnIds.dAdCreated, SqlDbType.DateTime, null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable |
                    ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            }

            // Role identity values come through R.*. In person rows they are taken from whatever
            // tRole row has iRoleId 0, or are null when no such row exists.
            AddDataColumn("bRoleEveryone");
            AddDataColumn("RoleBehaviorId");
            AddDataColumn("sPerson");
            AddDataColumn("sRole");
            AddDataColumn(nameof(ColumnIds.iRoleId));
        }

        /// <summary>
        /// Sorts people and groups together in one sequence by the shared Name alias. That alias is
        /// sPerson for person rows and sRole for role rows.
        /// </summary>
        public override string DefaultSortExpression()
        {
            return $"{nameof(ColumnIds.Name)} ASC";
        }

        /// <summary>
        /// Builds the SQL text for GroupsUsersSelectionGrid. Its query reads the grid's flags and
        /// markers by casting _grid back to this grid type.
        /// </summary>
        public class GroupsUsersSelectResponse : SelectCallbackResponse
        {
            public GroupsUsersSelectResponse(GroupsUsersSelectionGrid grid) : base(grid)
            {
            }

            public GroupsUsersSelectResponse(CallbackModel model, GroupsUsersSelectionGrid grid) : base(model, grid)
            {
            }

            /// <summary>
            /// UNION needs both halves to have the same number and order of columns. Any column
            /// added to one half needs a matching null or value at the same position in the other,
            /// and R.*, Tenant and SelectCustomColumns() appear in both for that reason. UNION also
            /// removes duplicate rows. The Type literal is the localized "PersonShort" or "Group"
            /// text for the default DB culture, inlined into the SQL string. The person half keeps
            /// only rows that are not system, removed, disabled or hidden, with PersonBehaviorId 1.
            /// In email-only mode, the role half keeps only roles with at least one member who is
            /// not removed, not disabled, not hidden and has sPersonEmail or Email2.
            /// </summary>
            protected override void FormatQuery()
            {
                _query = $@"
select 
	P.sPerson as [Name], 
    '{Localization.ResourceManager.GetString("PersonShort", Models.Database.tLocale.GetDefaultDbCultureInfo())}' AS Type,
	P.dPersonAdCreated as [dAdCreated],
	P.sPersonAdPath as [sAdPath],  
    P.ImportAdLastFound as [dLastImport],
	P.sPerson, 
	P.Phone2, 
	P.Email2, 
	sAccount, 
	M.sPerson Manager, 
	P.sPersonPersonalNumber, 
	sLocale, 
	P.sPersonCountry, 
	isnull(P.sPersonLogin, P.SamAccountName) as sPersonLogin, 
	P.sPersonPhone, 
	P.sPersonMobile, 
	P.sPersonEmail, 
	P.sPersonOffice, 
	P.sPersonDepartment, 
	P.sPersonWorkPosition,
	P.bHidden, 
    P.PersonPortraitHash,
	P.sPersonSID, 
	P.bPersonShared, 
	P.bPersonAccountDisabled, 
	P.dPersonCreated, 
	P.sPersonCountryAbbr, 
	P.sPersonCity, 
	P.mPersonContact,
	P.sPersonUrgentEmail, 
	P.dPersonRemoved,
	P.OutOfOfficeSince,
	D.sPerson Delegate, 
	ISNULL(Z.DisplayName, defZ.DisplayName)TimeZoneName, 
	CUSERLIC.LicenceType, 
	P.OutOfOfficeUntil, 
	P.IsOutOfOffice, 
	P.iPersonId as iPersonId,
	P.PersonBehaviorId, 
	P.sPersonAdGuid,
	R.*,
    t.[Name] as Tenant
	{SelectCustomColumns()}
from tPerson AS P 
	LEFT JOIN tAccount A ON iAccountId = liAccountId 
	LEFT JOIN tLocale L ON L.iLocaleId=P.iPersonLocaleId 
	LEFT JOIN tPerson M ON M.iPersonId=P.liPersonManagerPersonId 
	LEFT JOIN tPerson D ON D.iPersonId = P.liPersonDelegatePersonId 
	LEFT JOIN TimeZone Z ON Z.uid = P.TimeZone 
	LEFT JOIN TimeZone defZ ON defZ.uid = (SELECT sPropertyValue FROM tProperty WHERE sProperty = 'DefaultTimeZone') 
	LEFT JOIN vUserLicence CUSERLIC ON P.iPersonId = CUSERLIC.PersonId
	LEFT JOIN tRole R on R.iRoleId = 0
    LEFT JOIN AzureAdTenant t on P.AzureAdTenantId = t.id
    [$Person_tPersonCust_CPUSER_join$]
    [$Person_tAccountCust_join$]
WHERE P.bPersonSystem=0 AND P.dPersonRemoved IS NULL AND P.bPersonAccountDisabled = 0 AND P.bHidden = 0 AND P.PersonBehaviorId = 1 
{(((GroupsUsersSelectionGrid)_grid).ShowGuest ? string.Empty : " and P.bPersonGuest = 0")}
{(((GroupsUsersSelectionGrid)_grid).ShowOnlyWithEmails ? " and (P.sPersonEmail is not null or P.Email2 is not null)" : string.Empty)}

union 

select
	R.sRole as [Name],
    '{Localization.ResourceManager.GetString("Group", Models.Database.tLocale.GetDefaultDbCultureInfo())}' AS Type,
	R.AdCreated as [dAdCreated], 
	R.AdPath as [sAdPath], 
    R.LastImport as [dLastImport],
    null as sPerson,
	null as Phone2, 
	null as Email2, 
	null as sAccount, 
	null as Manager, 
	null as sPersonPersonalNumber, 
	null as sLocale, 
	null as sPersonCountry, 
	null as sPersonLogin, 
	null as sPersonPhone, 
	null as sPersonMobile, 
	null as sPersonEmail, 
	null as sPersonOffice, 
	null as sPersonDepartment, 
	null as sPersonWorkPosition,
	null as bHidden, 
    null as PersonPortraitHash,
	null as sPersonSID, 
	null as bPersonShared, 
	null as bPersonAccountDisabled, 
	null as dPersonCreated, 
	null as sPersonCountryAbbr, 
	null as sPersonCity,
	null as mPersonContact,
	null as sPersonUrgentEmail, 
	null as dPersonRemoved,
	null as OutOfOfficeSince,
	null as Delegate, 
	null as TimeZoneName, 
	null as LicenceType, 
	null as OutOfOfficeUntil, 
	null as IsOutOfOffice, 
	null as iPersonId,
	null as PersonBehaviorId, 
	null as sPersonAdGuid,
	R.*,
    t.[Name] as Tenant
	{SelectCustomColumns()}
 from tRole R  
	[$Role_tPersonCust_CPUSER_join$]
    [$Role_tAccountCust_join$]
    LEFT JOIN AzureAdTenant t on R.AzureAdTenantId = t.id
{(((GroupsUsersSelectionGrid)_grid).ShowOnlyWithEmails ? " where exists(select 1 from (SELECT distinct liRolePersonPersonId\r\n                    FROM tRolePerson RP\r\n                    WHERE liRolePersonRoleId = R.iRoleId) s\r\n                    JOIN tPerson P ON s.liRolePersonPersonId = P.iPersonId\r\n                    AND dPersonRemoved IS NULL\r\n                    AND bPersonAccountDisabled = 0\r\n                    AND bHidden = 0\r\n                    AND(P.sPersonEmail IS NOT NULL OR P.Email2 IS NOT NULL))" : string.Empty)}
";
                // The bracketed markers are not valid SQL. They must be replaced, either with a
                // join or with an empty string, before the query can run.
                _query = ((GroupsUsersSelectionGrid)_grid).ReplaceQueryMarks(_query);
            }
        }

        

        /// <summary>
        /// Each of the four markers becomes a LEFT JOIN when ActiveView shows any custom column
        /// with the matching prefix, and becomes empty otherwise. For example, if only a PrefixUser
        /// column is visible, both CPUSER markers become joins and both account markers vanish.
        /// Person and role variants use the same aliases, so the shared SelectCustomColumns() list
        /// sits in each half against the same alias names.
        /// </summary>
        public string ReplaceQueryMarks(string orig)
        {
            // The person half joins custom person data on the row's own iPersonId.
            string sqlQuery = orig.Replace("[$Person_tPersonCust_CPUSER_join$]",
                ActiveView.IsAnyCustomColumnVisible(PrefixUser)
                    ? "LEFT JOIN tPersonCust AS CPUSER ON CPUSER.liPersonId = P.iPersonId"
                    : "");
            // The person half joins custom account data through the person's liAccountId.
            sqlQuery = sqlQuery.Replace("[$Person_tAccountCust_join$]",
                ActiveView.IsAnyCustomColumnVisible(PrefixUserAccount)
                    ? "LEFT JOIN tAccountCust CUSERACCOUNT ON P.liAccountId = CUSERACCOUNT.liAccountId"
                    : "");

            // tRole rows have no person, so the role half joins on the constant 0. The CPUSER
            // alias then exists in that half too, filled from rows with liPersonId 0, or null when
            // there are none.
            sqlQuery = sqlQuery.Replace("[$Role_tPersonCust_CPUSER_join$]",
                ActiveView.IsAnyCustomColumnVisible(PrefixUser)
                    ? "LEFT JOIN tPersonCust AS CPUSER ON CPUSER.liPersonId = 0"
                    : "");
            // The account variant follows the same constant-0 join, so CUSERACCOUNT also exists in
            // the role half and the SQL in both halves names the same aliases.
            sqlQuery = sqlQuery.Replace("[$Role_tAccountCust_join$]",
                ActiveView.IsAnyCustomColumnVisible(PrefixUserAccount)
                    ? "LEFT JOIN tAccountCust CUSERACCOUNT ON 0 = CUSERACCOUNT.liAccountId"
                    : "");
            return sqlQuery;
        }
    }
}
