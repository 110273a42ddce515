/*
 * Grid listing the people recorded under a given person in the PersonManager table, with contact,
 * organization, manager, delegate, time zone and absence columns. It is built either with the
 * owner id or from a callback dictionary; both paths declare columns and then load state. On the
 * initial select the owner id is written out as personId. Select callbacks create a
 * SubordinatesSelectResponse, whose FormatQuery builds the SQL, has the grid swap its join markers
 * through ReplaceQueryMarks, and binds the owner id and the current person's id and requester
 * flag. CustomViewParameters turns hidden id and hash columns into portrait cell data.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.Persons
{
    public class SubordinatesGrid : WebGrid
    {
        /// <summary>
        /// Both constructors pass this key to the base grid, so the two construction paths use the
        /// same profile name.
        /// </summary>
        public const string PROFILE_NAME = "Hd\\SubordinatesListCtrl";

        /// <summary>
        /// The new modifier hides the base ColumnIds. Several members, such as Manager, Delegate,
        /// TimeZoneName and DirectSubordinate, match aliases defined in the query of
        /// SubordinatesSelectResponse rather than tPerson columns.
        /// </summary>
        public new enum ColumnIds
        {
            sPerson,
            sPersonPhone,
            sPersonMobile,
            sPersonEmail,
            sPersonOffice, 
            sPersonDepartment,
            sPersonWorkPosition,
            mPersonContact,
            sPersonUrgentEmail,
            sPersonCity,
            sPersonCountry,
            sPersonCountryAbbr,
            sPersonPreferredLanguage,
            OutOfOfficeSince,
            sAccount,
            sPersonPersonalNumber,
            Manager,
            PersonHd,
            PersonFunction,
            Email2,
            Phone2,
            Delegate,
            TimeZoneName,
            OutOfOfficeUntil,
            IsOutOfOffice,
			DirectSubordinate                     
        }

        public int PersonId { get; set; }

        /// <summary>
        /// Used when the owner id is known directly; apart from how PersonId is obtained, it does
        /// the same steps in the same order as the dictionary constructor.
        /// </summary>
        public SubordinatesGrid(int personId) : base(PROFILE_NAME)
        {
            PersonId = personId;
            AllowHighlight = true;

            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Rebuilds the grid from callback data using the personId key that OnInitialSelect writes.
        /// Without that key PersonId stays 0, and a non-numeric value makes Int32.Parse throw a
        /// FormatException.
        /// </summary>
        public SubordinatesGrid(Dictionary<string, string> additionalData)
            : base(PROFILE_NAME)
        {
            if (additionalData.ContainsKey("personId"))
                PersonId = Int32.Parse(additionalData["personId"]);

            AllowHighlight = true;

            DeclareColumns();
            LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Subordinates_StateString;
        }

        /// <summary>
        /// Stores the owner id under personId, the key the dictionary constructor reads. If this
        /// data is passed back to that constructor, the rebuilt grid gets the same PersonId.
        /// </summary>
        public override void OnInitialSelect(Grid.Callbacks.SelectCallbackResponse response)
        {
            response.AdditionalParameters["personId"] = PersonId.ToString();
        }

        /// <summary>
        /// A null model gives a response built from the grid alone, otherwise the model is passed
        /// along as well; in both cases the SQL comes from FormatQuery below.
        /// </summary>
        public override Grid.Callbacks.SelectCallbackResponse GetSelectCallbackResponse(Grid.Callbacks.CallbackModel model)
        {
            if (model == null)
                return new SubordinatesSelectResponse(this);

            return new SubordinatesSelectResponse(model, this);
        }

        /// <summary>
        /// Each of the three portrait columns reads an id, a display name and a portrait hash from
        /// the row. For example, Manager uses the ManagerPersonId and ManagerPortraitHash keys,
        /// which exist because DeclareColumns adds them as data columns and the query selects them
        /// under those aliases. Every other column falls through to the base implementation.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "sPerson")
            {
                return PortraitModel.GetPortraitCellData(rowData["iPersonId"], rowData["sPerson"], rowData["PersonPortraitHash"], false, true);
            }

            if (dbColumn == "Manager")
            {
                return PortraitModel.GetPortraitCellData(rowData["ManagerPersonId"], rowData["Manager"], rowData["ManagerPortraitHash"], false, true);
            }

            if (dbColumn == "Delegate")
            {
                return PortraitModel.GetPortraitCellData(rowData["DelegatePersonId"], rowData["Delegate"], rowData["DelegatePortraitHash"], false, true);
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// The three portrait columns use the PortraitCell view with only the filter-variables
        /// flag, so unlike the rest they are not marked sortable. Date columns align right, and the
        /// two bit columns align left.
        /// </summary>
        public override void DeclareColumns()
        {
            AddDbColumn(Localization.Person, ColumnIds.sPerson, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);
            AddDbColumn(Localization.WorkPhone2, ColumnIds.Phone2, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Email2, ColumnIds.Email2, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Organization, ColumnIds.sAccount, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Manager, ColumnIds.Manager, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);
            AddDbColumn(Localization.PersonalNumber, ColumnIds.sPersonPersonalNumber, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Country, ColumnIds.sPersonCountry, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.WorkPhone, ColumnIds.sPersonPhone, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Mobile, ColumnIds.sPersonMobile, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Email, ColumnIds.sPersonEmail, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Office, ColumnIds.sPersonOffice, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Department, ColumnIds.sPersonDepartment, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.WorkPosition, ColumnIds.sPersonWorkPosition, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.CountryAbbr, ColumnIds.sPersonCountryAbbr, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.City, ColumnIds.sPersonCity, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.AdditionalContacts, ColumnIds.mPersonContact, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.UrgentEmail, ColumnIds.sPersonUrgentEmail, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.OutOfOfficeSince, ColumnIds.OutOfOfficeSince, SqlDbType.DateTime, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn(Localization.Delegate, ColumnIds.Delegate, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);
            AddDbColumn(Localization.TimeZone, ColumnIds.TimeZoneName, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.OutOfOfficeUntil, ColumnIds.OutOfOfficeUntil, SqlDbType.DateTime, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);

            AddDbColumn(Localization.Absence, ColumnIds.IsOutOfOffice, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.DirectSubordinate, ColumnIds.DirectSubordinate, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

			// These hidden columns supply CustomViewParameters. iPersonId and PersonPortraitHash
			// come from P.*, and the other four come from aliases in the query.
			AddDataColumn("iPersonId", true);
            AddDataColumn("PersonPortraitHash");
            AddDataColumn("ManagerPersonId");
            AddDataColumn("ManagerPortraitHash");
            AddDataColumn("DelegatePersonId");
            AddDataColumn("DelegatePortraitHash");

            // Person and organization custom columns are added only when the current person is a
            // contacts reader or a contact manager.
            if ((PersonPrincipal.CurrentPerson.IsContactsReader() || PersonPrincipal.CurrentPerson.IsContactManager())) {
                AddCustomColumns("tPersonCust", PrefixUser, "", "", "");
                AddCustomColumns("tAccountCust", PrefixUserAccount, Localization.Organization, "", "");
            }
        }

        public override string DefaultSortExpression()
        {
            return "sPerson ASC";
        }

        /// <summary>
        /// Supplies the grid's SQL. It reaches PersonId and ReplaceQueryMarks by casting _grid back
        /// to SubordinatesGrid; the cast holds because both constructors accept only that type.
        /// </summary>
        public class SubordinatesSelectResponse : Grid.Callbacks.SelectCallbackResponse
        {
            public SubordinatesSelectResponse(SubordinatesGrid grid) : base(grid) { }

            public SubordinatesSelectResponse(Grid.Callbacks.CallbackModel model, SubordinatesGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // Rows start from tPerson P and keep only non-system, non-removed, non-guest,
                // enabled people whose PersonManager row names @iPersonId as manager. That WHERE
                // test discards the NULL rows of the PersonManager LEFT JOIN. DirectSubordinate is
                // 1 only at Distance 1: with owner 10, employee 25 at Distance 2 shows 0, and at
                // Distance 1 shows 1. TimeZoneName falls back to the zone whose uid equals the
                // DefaultTimeZone property. When @onlyRequester is 1, a row must share the current
                // person's account or be managed by them. The final block adds the visibility
                // checks described inline.
                _query = $@"SELECT 
P.*, 
A.sAccount, 
L.sLocale, 
ISNULL(Z.DisplayName, defZ.DisplayName) TimeZoneName, 
M.sPerson Manager, 
M.iPersonId ManagerPersonId, 
M.PersonPortraitHash ManagerPortraitHash, 
D.sPerson Delegate, 
D.iPersonId DelegatePersonId, 
D.PersonPortraitHash DelegatePortraitHash, 
CAST (CASE WHEN  PM.ManagerPersonId = @iPersonId and PM.Distance = 1 THEN 1 ELSE 0 END AS BIT) DirectSubordinate
{SelectCustomColumns()}
FROM tPerson AS P 
LEFT JOIN tAccount A ON iAccountId = liAccountId 
LEFT JOIN tLocale L ON L.iLocaleId=P.iPersonLocaleId 
LEFT JOIN tPerson M ON M.iPersonId=P.liPersonManagerPersonId 
LEFT JOIN tPerson D ON D.iPersonId = P.liPersonDelegatePersonId 
LEFT JOIN TimeZone Z ON Z.uid = P.TimeZone 
LEFT JOIN TimeZone defZ ON defZ.uid = (SELECT sPropertyValue FROM tProperty WHERE sProperty = 'DefaultTimeZone') 
LEFT JOIN PersonManager PM on P.iPersonId = PM.EmployeePersonId
LEFT JOIN tPerson CP ON CP.iPersonId = @currentPersonId
[$tPersonCust_CPUSER_join$]
[$tAccountCust_join$]
WHERE 
    P.bPersonSystem=0 AND 
    P.dPersonRemoved IS NULL AND 
    P.bPersonGuest=0 AND 
    P.bPersonAccountDisabled=0 AND
	((@onlyRequester=0) or (CP.liAccountId = P.liAccountId OR PM.ManagerPersonId = CP.iPersonId)) AND
    PM.ManagerPersonId = @iPersonId
    and ( 
		--uživatel ve skupině čtenáři kontaktů nebo správci kontaktů
		exists (select top 1 iRolePersonId from tRolePerson
				join tRole on liRolePersonRoleId = iRoleId and RoleBehaviorId in (7, 27)
				where liRolePersonPersonId = @currentPersonId)
		or (
			--uživatel ze stejné organizace
			(P.liAccountId = (select liAccountId from tPerson 
					join tAccount on liAccountId = iAccountId and dRemoved is null
					where iPersonId = @currentPersonId) and P.liAccountId is not null )
    
			--uživatel ze stejného řešitelského týmu - operátor
			or P.iPersonId in (select PersonId from HdSectionOperator where HdSectionId in (select HdSectionId from HdSectionOperator where PersonId = @currentPersonId))
			--uživatel ze stejného řešitelského týmu - řešitel
			or P.iPersonId in (select PersonId from HdSectionSolver where HdSectionId in (select HdSectionId from HdSectionSolver where PersonId = @currentPersonId))
			--uživatel ze stejného řešitelského týmu - manažer
			or P.iPersonId in (select PersonId from HdSectionManager where HdSectionId in (select HdSectionId from HdSectionManager where PersonId = @currentPersonId))
    
			--uživatel má SLA do služby, kde je přihlášený člen řešitelského týmu
			or P.iPersonId in (select liSlaAccessPersonId from vSlaAccess where liSlaAccessHdSectionId in 
				(select HdSectionId from HdSectionOperator where PersonId = @currentPersonId
				union
				select HdSectionId from HdSectionSolver where PersonId = @currentPersonId 
				union
				select HdSectionId from HdSectionManager where PersonId = @currentPersonId))
            --- uživatel je členem skupiny žadatelů, pro které má uživatel nastavenou roli Mimořádný operátor
			or P.iPersonId in (select Requester.liRolePersonPersonId from vHdSectionIrregularOperator iop
				join tRolePerson Requester on iop.RequesterRoleId = Requester.liRolePersonRoleId
				where PersonId=@currentPersonId)
		)
		)
";
                // Fills the two bracketed markers with custom-table joins or empty text before the
                // parameters are added, since otherwise the markers would stay in the SQL text as
                // they are.
                _query = ((SubordinatesGrid)_grid).ReplaceQueryMarks(_query);
                // The owner id drives both the subordinate filter and the DirectSubordinate flag.
                _whereParameters.Add("iPersonId", ((SubordinatesGrid)_grid).PersonId, DbType.Int32);
                // The current person's id feeds the CP join and every visibility subquery in the
                // final block.
                _whereParameters.Add("currentPersonId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                // A true value turns on the account-or-managed restriction; with false, that part
                // of the WHERE clause passes every row.
                _whereParameters.Add("onlyRequester", PersonPrincipal.CurrentPerson.IsOnlyRequester(), DbType.Boolean);
            }
        }

        /// <summary>
        /// Each marker becomes a LEFT JOIN only when the active view shows at least one custom
        /// column with the matching prefix, and becomes an empty string otherwise. Example: with
        /// person columns visible and organization columns hidden, the result holds the CPUSER join
        /// and a blank line where the account marker was. Only the exact marker text is replaced,
        /// so renaming a marker in the query without changing it here leaves it unreplaced.
        /// </summary>
        public string ReplaceQueryMarks(string orig)
        {
            string result = orig.Replace("[$tPersonCust_CPUSER_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixUser) ? "LEFT JOIN tPersonCust AS CPUSER ON CPUSER.liPersonId = P.iPersonId" : "");
            result = result.Replace("[$tAccountCust_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixUserAccount) ? "LEFT JOIN tAccountCust CUSERACCOUNT ON P.liAccountId = CUSERACCOUNT.liAccountId" : "");
            return result;
        }
    }
}
