/*
 * Defines the administrator-only grid that lists periodic alerts. The constructor sets the
 * highlight and click-to-URL options, declares the columns and only then loads saved state under
 * PROFILE_NAME. Row data comes from PeriodicAlertsSelectResponse, whose query joins each alert to
 * its period and computes a localized State text. The IsEnabled and ErrorMessage data columns feed
 * RowClass and CustomViewParameters, which mark disabled rows and choose the state icons.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models
{
    [AccessAuthorize(Roles = "Administrator")]
    public class PeriodicAlertsGrid : WebGrid
    {
        public const string PROFILE_NAME = "WebApp\\PeriodicAlertsGrid";

        public override bool CountTotalItems => true;

        public PeriodicAlertsGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;

            DeclareColumns();

            LoadState();
        }

        /// <summary>
        /// Ignores additionalData and only runs the parameterless constructor.
        /// </summary>
        public PeriodicAlertsGrid(Dictionary<string, string> additionalData) : this()
        {
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_PeriodicAlerts_StateString;
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
                return new PeriodicAlertsSelectResponse(this);
            else
                return new PeriodicAlertsSelectResponse(model, this);
        }

        public override string RowClass(IDictionary<string, object> rowData)
        {
            string classname = "";

            // Disabled alerts get the closed-row CSS class; the trailing space keeps it separable
            // from other class names. Enabled rows get an empty string.
            if (!(bool)rowData["IsEnabled"])
                classname += "grid-ticket-closed ";

            return classname;
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Only the State column gets custom view parameters; every other column falls back to
            // the base grid.
            if (dbColumn == nameof(ColumnIds.State)) // State
            {
                var viewParams = new Dictionary<string, object>();
                List<Tuple<string, string, string>> icons = new List<Tuple<string, string, string>>();

                bool isEnabled = (bool)rowData["IsEnabled"];
                bool hasError = !string.IsNullOrEmpty((string)rowData["ErrorMessage"]);

                // An error wins regardless of IsEnabled and shows a warning icon labelled with the
                // error message. Without an error, only a disabled alert gets an icon, so an
                // enabled one shows none.
                if (!hasError)
                {
                    if (!isEnabled)
                        icons.Add(new Tuple<string, string, string>("prohibited_20_regular", "fabric-icon__red", Localization.Disabled));
                }
                else
                {
                    icons.Add(new Tuple<string, string, string>("warning_20_regular", "fabric-icon__red", (string)rowData["ErrorMessage"]));
                }

                // For example, an enabled alert with no error gives showText false and an empty
                // icon list.
                viewParams.Add("showText", !isEnabled || hasError);
                viewParams.Add("icons", icons);

                return viewParams;
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// The member names are used as grid column names and match the aliases in the select
        /// query, such as PeriodName, StartDate, LastSent and State.
        /// </summary>
        public enum ColumnIds
        {
            CheckBoxSelect,
            State,
            Name,
            Description,
            PeriodName,
            StartDate,
            LastSent,
        }

        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
            AddDbColumn(Localization.State, ColumnIds.State, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Name, ColumnIds.Name, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Description, ColumnIds.Description, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.SendingPeriod, ColumnIds.PeriodName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Start, ColumnIds.StartDate, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.LastSentDate, ColumnIds.LastSent, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            // These data columns make id, IsEnabled and ErrorMessage available in rowData, where
            // RowClass and CustomViewParameters read them by these names.
            AddDataColumn("id", true);
            AddDataColumn("IsEnabled");
            AddDataColumn("ErrorMessage");
        }

        public override string DefaultSortExpression()
        {
            return "Name ASC";
        }

        public class PeriodicAlertsSelectResponse : SelectCallbackResponse
        {
            public PeriodicAlertsSelectResponse(PeriodicAlertsGrid grid) : base(grid) { }
            public PeriodicAlertsSelectResponse(CallbackModel model, PeriodicAlertsGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // State is Enabled only for an enabled alert with a null ErrorMessage, Disabled
                // only for a disabled one with a null ErrorMessage, and Error otherwise. For
                // example, a disabled alert with an error message shows Error. The localized words
                // are embedded as SQL literals, so each passes through SqlText first.
                _query = $@"
SELECT PA.id, PA.IsEnabled, PA.IsEnabled AS Allowed, PA.Name, PA.Description, PAP.Name AS PeriodName, PA.StartDate, PA.LastSent, PA.ErrorMessage
    , case when PA.IsEnabled = 1 and PA.ErrorMessage is null then '{SqlText(Localization.Enabled)}'
		when PA.IsEnabled = 0 and PA.ErrorMessage is null then '{SqlText(Localization.Disabled)}'
		else '{SqlText(Localization.Error)}'
	end as [State]
FROM PeriodicAlert PA
JOIN PeriodicAlertPeriod PAP ON PA.PeriodicAlertPeriodId = PAP.id";

                // Adds the current person's locale id as the localeId parameter.
                _whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId());
            }

            /// <summary>
            /// Doubles each single quote so the localized text stays one SQL string literal, for
            /// example it's becomes it''s. A null value returns null.
            /// </summary>
            private static string SqlText(string value)
            {
                return value?.Replace("'", "''");
            }
        }
    }
}
