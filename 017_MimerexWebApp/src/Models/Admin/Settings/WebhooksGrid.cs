/*
 * Shows every webhook in an admin grid for the named roles, with its topic name from a join. The
 * query builds a Status text column, and CustomViewParameters shows it as icons based on the
 * hidden Enabled and ErrorMessage columns. RowClass gives disabled rows an extra CSS class. The
 * grid asks for total counts and sorts newest-created first by default. The query has no filter
 * parameters, so no constructor input narrows the rows.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using System.Data;

namespace Mimerex.WebApp.Models.Admin.Settings
{
    [AccessAuthorize(Roles = "Administrator, SettingsManager")]
    public class WebhooksGrid : WebGrid
    {
        public const string PROFILE_NAME = "Admin\\WebhooksList";

        public override bool CountTotalItems => true;

        public WebhooksGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// additionalData is ignored, and construction goes through the parameterless constructor.
        /// </summary>
        public WebhooksGrid(Dictionary<string, string> additionalData) : this()
        {
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_Webhooks_StateString;
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new WebhooksSelectResponse(this);
            }
            else
            {
                return new WebhooksSelectResponse(model, this);
            }
        }

        public override string RowClass(IDictionary<string, object> rowData)
        {
            string size = "";
            // Enabled is unboxed straight to bool. A disabled row gets "grid-ticket-closed " with
            // a trailing space, and an enabled row gets an empty string.
            if (!(bool)rowData["Enabled"])
            {
                size += "grid-ticket-closed ";
            }

            return size;
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "Status")
            {
                var dict = new Dictionary<string, object>();
                var iconsData = new List<Tuple<string, string, string>>();

                var enabled = (bool)rowData["Enabled"];
                // A null or empty ErrorMessage counts as no error.
                var isError = !string.IsNullOrEmpty((string)rowData["ErrorMessage"]);

                // An error takes precedence over the disabled state, and its icon shows the stored
                // message itself. For example, Enabled=false with ErrorMessage "timeout" shows
                // only the red warning icon with "timeout".
                if (isError)
                {
                    iconsData.Add(new Tuple<string, string, string>("warning_20_regular", "fabric-icon__red", (string)rowData["ErrorMessage"]));
                }
                else if (!enabled)
                {
                    iconsData.Add(new Tuple<string, string, string>("prohibited_20_regular", "fabric-icon__red", Localization.Disabled));
                }

                // This equals !enabled || isError, so text is hidden only for an enabled webhook
                // with no error.
                dict.Add("showText", !(enabled && !isError));
                dict.Add("icons", iconsData);

                return dict;
            }
            else
            {
                return base.CustomViewParameters(dbColumn, rowData);
            }
        }

        public override void DeclareColumns()
        {
            // The checkbox column comes first. Enabled and ErrorMessage are declared as data
            // columns further down because RowClass and CustomViewParameters read them.
            AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter |
                                     EGridListHeaderDataFlag.gccfAlignCenter |
                                     EGridListHeaderDataFlag.gccfPermanentCheckbox);

            AddDbColumn(Localization.State, ColumnIds.Status, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Name, ColumnIds.Name, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Topic, ColumnIds.Topic, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.LastInvoked, ColumnIds.LastInvoked, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Created, ColumnIds.Created, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Url, ColumnIds.Url, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDataColumn("id", true);
            AddDataColumn("Enabled");
            AddDataColumn("ErrorMessage");
        }

        /// <summary>
        /// Status must match both the "Status" check in CustomViewParameters and the [Status] alias
        /// in the query.
        /// </summary>
        public enum ColumnIds
        {
            Status,
            Name,
            Topic,
            LastInvoked,
            Created,
            Url,
            CheckBoxSelect
        }

        public override string DefaultSortExpression()
        {
            return "Created DESC";
        }

        public class WebhooksSelectResponse : SelectCallbackResponse
        {
            public WebhooksSelectResponse(WebhooksGrid grid) : base(grid) { }
            public WebhooksSelectResponse(CallbackModel model, WebhooksGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // Status follows these rules: enabled with a null ErrorMessage is Enabled,
                // disabled with a null ErrorMessage is Disabled, and any non-null ErrorMessage is
                // Error whatever Enabled says. The inner join leaves out webhooks whose TopicId
                // has no WebhookTopic row.
                _query = $@"
                    select w.id, w.[Name], wt.[Name] as Topic, w.LastInvoked, w.Created, w.[Url], w.Enabled, w.ErrorMessage,
                        case when w.Enabled = 1 and w.ErrorMessage is null then '{Resources.Localization.Enabled}'
		                        when w.Enabled = 0 and w.ErrorMessage is null then '{Resources.Localization.Disabled}'
		                        else '{Resources.Localization.Error}'
	                        end as [Status]
                    from Webhook w
                    join WebhookTopic wt on wt.id = w.TopicId";
            }
        }


    }
}
