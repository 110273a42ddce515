/*
 * Lists company accounts in a grid with contact details, address strings and employee counts,
 * optionally including removed accounts. Each constructor sets the view mode, declares the columns
 * and loads saved state; the dictionary overload can then override ShowRemoved. The nested
 * response class builds the SQL and binds ShowRemoved as @showRemoved, which the WHERE clause uses
 * to decide whether removed rows appear. Custom columns are declared only for users who read or
 * manage contacts.
 */
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Resources;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Data;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Models.Grid.Filter;
using Mimerex.WebApp.Infrastructure;
using static Mimerex.WebApp.Models.Grid.Sort;

namespace Mimerex.WebApp.Models.Companies
{
	public class CompaniesGrid : WebGrid
	{
		/// <summary>
		/// The public constructors always use mCompany; the protected ones let a derived grid
		/// choose another mode and profile name.
		/// </summary>
		public enum ViewMode
		{
			mCompany,
			mSearch
		}

        public enum ColumnIds
		{
            sIcon,
            sAccount,
			dCreated,
			dModified,  
			dRemoved,
			sModifiedByPerson,
			sCreatedByPerson,
			sRemovedByPerson,
            sEmployeeCount,
            Phone,
            Phone2,
            Email,
            Email2,
            Web,
            Fax,
            IdentificationNumber,
            TaxIdentificationNumber,
            Address,
            Address2
        }

        public const string PROFILE_NAME = "Hd\\HdAccountListCtrl";

        public override bool CountTotalItems { get { return true;  } }
        
		public ViewMode Mode { get; protected set; }

		public CompaniesGrid(): this(ViewMode.mCompany, PROFILE_NAME)
        {
		}

		public CompaniesGrid(Dictionary<string, string> additionalData) : this(additionalData, ViewMode.mCompany, PROFILE_NAME)
        {
        }
				
		/// <summary>
		/// Shared setup: ShowRemoved is set to false before LoadState runs.
		/// </summary>
		protected CompaniesGrid(ViewMode mode, string name) : base(name)
        {
			Mode = mode;
			AllowHighlight = true;
			ShowRemoved = false;
			DeclareColumns();
			LoadState();
		}

		/// <summary>
		/// Runs after the chained constructor has declared columns and loaded state, so a
		/// "showRemoved" entry is the last value assigned. Boolean.Parse accepts "true" or "false"
		/// in any case and throws on anything else.
		/// </summary>
		protected CompaniesGrid(Dictionary<string, string> additionalData, ViewMode mode, string name) : this(mode, name)
        {
			if (additionalData.ContainsKey("showRemoved"))
				ShowRemoved = Boolean.Parse(additionalData["showRemoved"]);
		}

        #region Override

        /// <summary>
        /// Falls back to the localized default only when the default profile yields null.
        /// </summary>
        public override string GetInitialProfileValue()
        {
            return LoadDefaultStateFromDefaultProfile() ?? Localization.CompaniesGrid;
        }

        public override void DeclareColumns()
		{
			AddDbColumn<ColumnIds>(Localization.Name, ColumnIds.sAccount, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);  
            AddDbColumn<ColumnIds>(Localization.Phone, ColumnIds.Phone, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Phone2, ColumnIds.Phone2, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Fax, ColumnIds.Fax, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Email, ColumnIds.Email, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Email2, ColumnIds.Email2, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Address, ColumnIds.Address, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Address2, ColumnIds.Address2, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Web, ColumnIds.Web, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.IdentificationNumber, ColumnIds.IdentificationNumber, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.TaxIdentificationNumber, ColumnIds.TaxIdentificationNumber, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            // iAccountId is the row key, and sAccount is also kept as a raw data column.
            AddDataColumn("iAccountId", key: true);
			AddDataColumn("sAccount");

            // "CACCOUNT" must match the alias the query gives tAccountCust.
            if (PersonPrincipal.CurrentPerson.IsContactsReader() || PersonPrincipal.CurrentPerson.IsContactManager())
                AddCustomColumns("tAccountCust", "CACCOUNT", "", "", "");
        }

        public override string DefaultSortExpression()
        {
            return $"{ColumnIds.sAccount.ToString()} ASC";
        }

        public override Grid.Callbacks.SelectCallbackResponse GetSelectCallbackResponse(Grid.Callbacks.CallbackModel model)
        {
			if (model == null)
				return new CompaniesSelectResponse(this);
			return new CompaniesSelectResponse(model, this);
        }

        #endregion

        #region Nested class

        public class CompaniesSelectResponse : Grid.Callbacks.SelectCallbackResponse
		{
			public CompaniesSelectResponse(CompaniesGrid grid) : base(grid) { }
			public CompaniesSelectResponse(Grid.Callbacks.CallbackModel model, CompaniesGrid grid) : base(model, grid) { }

            /// <summary>
            /// The inner join to tAccountCust keeps only accounts that have a row there. OUTER
            /// APPLY computes both address strings per account. The subquery counts persons per
            /// account; because of the left join, an account with no persons gets a null
            /// EmployeeCount, not 0.
            /// </summary>
            protected override void FormatQuery()
            {
				_query = $@"
SELECT A.*, '' AS {ColumnIds.sIcon}, Addresses.[Address], Addresses.Address2, PA.EmployeeCount 
	--,PCREATE.sPerson sCreatedByPerson, PMODIFY.sPerson sModifiedByPerson, PREMOVE.sPerson sRemovedByPerson
	{SelectCustomColumns()}
FROM tAccount A 
    INNER JOIN tAccountCust CACCOUNT ON A.iAccountId = CACCOUNT.liAccountId 
	--LEFT JOIN tPerson PCREATE ON PCREATE.iPersonId = A.liCreatedPersonId 
	--LEFT JOIN tPerson PMODIFY ON PMODIFY.iPersonId = A.liModifiedPersonId 
	--LEFT JOIN tPerson PREMOVE ON PREMOVE.iPersonId = A.liRemovedPersonId 
	
	OUTER APPLY
	(
		SELECT dbo.fAddressString(A.AddressId) AS [Address], dbo.fAddressString(A.Address2Id) AS Address2
		FROM tAccount
		WHERE iAccountId = A.iAccountId
	) AS Addresses
	LEFT JOIN (SELECT P.liAccountId AccountId, count(*) EmployeeCount FROM tPerson P GROUP BY P.liAccountId) AS PA ON PA.AccountId = A.iAccountId
WHERE (A.dRemoved IS NULL OR @showRemoved = 1)
";

                // With ShowRemoved false, @showRemoved is 0 and only rows with a null dRemoved
                // pass; with true, removed accounts are returned as well.
                _whereParameters.Add("showRemoved", _grid.ShowRemoved, DbType.Boolean); 
			}
		}

        #endregion Nested class
    }
}
