/*
 * Defines a grid of persons: it declares the visible and hidden columns, picks the initial layout
 * string and builds the SQL that the select callback runs. Construction sets the view mode,
 * switches highlighting on, defaults ShowRemoved to false, declares the columns and then loads
 * saved state, in that order. PersonsSelectResponse serves a select request, and its FormatQuery
 * reads ShowRemoved from the grid to decide whether removed persons appear. Custom person columns
 * are declared only for contact readers or contact managers, and the text returned by
 * SelectCustomColumns is spliced into the query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Models.Persons
{
    public class PersonsGrid : WebGrid
    {
        public const string PROFILE_NAME = @"Hd\AddreesBookListCtrl";

        public override bool CountTotalItems => true;

        /// <summary>
        /// Only some members are passed to AddDbColumn below, but the rest still hold ordinal
        /// positions. Inserting, removing or reordering a member therefore changes the numeric
        /// value of every member after it.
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
            Reserved10,
            Reserved9,
            sPersonIcon,
            notused,
            mPersonContact,
            sPersonUrgentEmail,
            dPersonRemoved,
            Reserver11,
            Reserver12,
            Reserver13,
            sPersonSID,
            sPersonCity,
            sPersonAdPath,
            dPersonAdCreated,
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
            Phone2
        };

        public enum ViewMode
        {
            mPerson,
            mSearch
        };

        /// <summary>
        /// Both public constructors pass mPerson, so a different mode can only come from a subclass
        /// through the protected constructors; nothing in this class reads Mode.
        /// </summary>
        public ViewMode Mode { get; protected set; }

        public PersonsGrid() : this(ViewMode.mPerson, PROFILE_NAME)
        {
        }

        public PersonsGrid(Dictionary<string, string> additionalData) :
            this(additionalData, ViewMode.mPerson, PROFILE_NAME)
        {
        }

        /// <summary>
        /// ShowRemoved is set to false before DeclareColumns and LoadState run, so removed persons
        /// stay hidden unless later code changes the flag.
        /// </summary>
        protected PersonsGrid(ViewMode mode, string name) : base(name)
        {
            Mode = mode;
            AllowHighlight = true;
            ShowRemoved = false;
            DeclareColumns();
            LoadState();
        }

        protected PersonsGrid(Dictionary<string, string> additionalData, ViewMode mode, string name) : this(mode, name)
        {
            // This runs after the chained constructor has finished, including LoadState, so a
            // showRemoved entry replaces the earlier default. Boolean.Parse accepts only true or
            // false, in any letter case, and throws FormatException for other text such as "1".
            if (additionalData.ContainsKey("showRemoved"))
            {
                ShowRemoved = Boolean.Parse(additionalData["showRemoved"]);
            }
        }

        public override string GetInitialProfileValue()
        {
            // A null result falls back to the localized default layout. An empty string is not
            // null and is returned unchanged.
            string result = LoadDefaultStateFromDefaultProfile();

            return result ?? Localization.PersonsGrid;
        }

        public override void DeclareColumns()
        {
            // Every visible column is a sortable, left-aligned NVarChar column. ColumnIds.sAccount
            // matches the A.sAccount column that FormatQuery takes from the left-joined tAccount.
            AddDbColumn(Localization.PersonShort, ColumnIds.sPerson, SqlDbType.NVarChar, null,
                EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.Mobile, ColumnIds.sPersonMobile, SqlDbType.NVarChar, null,
                EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.WorkPhone, ColumnIds.sPersonPhone, SqlDbType.NVarChar, null,
                EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.WorkPhone2, ColumnIds.Phone2, SqlDbType.NVarChar, null,
                EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.Email, ColumnIds.sPersonEmail, SqlDbType.NVarChar, null,
                EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.Email2, ColumnIds.Email2, SqlDbType.NVarChar, null,
                EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.Organization, ColumnIds.sAccount, SqlDbType.NVarChar, null,
                EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.Department, ColumnIds.sPersonDepartment, SqlDbType.NVarChar, null,
                EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.WorkPosition, ColumnIds.sPersonWorkPosition, SqlDbType.NVarChar, null,
                EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.Office, ColumnIds.sPersonOffice, SqlDbType.NVarChar, null,
                EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.AdditionalContacts, ColumnIds.mPersonContact, SqlDbType.NVarChar, null,
                EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDataColumn("iPersonId", true);
            AddDataColumn("sPerson");

            // Custom columns from tPersonCust, under the alias CPERSON, are declared only for
            // contact readers or contact managers. The alias matches the join in FormatQuery,
            // which is present for every user.
            if (PersonPrincipal.CurrentPerson.IsContactsReader() || PersonPrincipal.CurrentPerson.IsContactManager())
            {
                AddCustomColumns("tPersonCust", "CPERSON");

            }
        }

        public override string DefaultSortExpression()
        {
            return "sPerson ASC";
        }

        /// <summary>
        /// A null model builds the response from the grid alone; otherwise the callback model is
        /// passed on as well.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new PersonsSelectResponse(this);
            }
            return new PersonsSelectResponse(model, this);
        }

        public class PersonsSelectResponse : SelectCallbackResponse
        {
            public PersonsSelectResponse(PersonsGrid grid) : base(grid)
            {
            }

            public PersonsSelectResponse(CallbackModel model, PersonsGrid grid) : base(model, grid)
            {
            }

            protected override void FormatQuery()
            {
                // The INNER JOIN keeps only persons that have a tPersonCust row, while the LEFT
                // JOIN keeps persons without an account, whose sAccount is then NULL. System,
                // guest and hidden persons are always excluded. The SelectCustomColumns text is
                // placed right after A.sAccount in the select list.
                this._query = string.Format(@"
SELECT P.*, '' AS sIcon, A.sAccount {0}
FROM tPerson AS P
    INNER JOIN tPersonCust CPERSON ON P.iPersonId = CPERSON.liPersonId
	LEFT JOIN tAccount A ON iAccountId = liAccountId
WHERE P.bPersonSystem=0 AND P.bPersonGuest=0 AND P.bHidden = 0	
    AND (P.dPersonRemoved IS NULL OR @showRemoved=1)
", SelectCustomColumns());

                // Binds @showRemoved from the grid. With ShowRemoved false the parameter is 0, so
                // only rows with a null dPersonRemoved remain; with true the condition holds for
                // every row and removed persons are listed too.
                _whereParameters.Add("showRemoved", ((WebGrid)_grid).ShowRemoved, DbType.Boolean);
            }
        }
    }
}
