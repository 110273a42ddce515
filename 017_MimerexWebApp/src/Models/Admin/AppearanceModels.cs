/*
 * Lists print report templates in an admin grid and can hide templates of the asset-label type.
 * PrintReportTemplatesModel creates the grid with a fixed profile name and the SD profile type.
 * The grid constructor declares its columns and then loads saved state. OnInitialSelect writes the
 * exclusion flag into the response's AdditionalParameters under "ExcludeAssetLabelTemplates", the
 * same key the dictionary constructor reads. The nested select response copies the flag when it is
 * built and uses it in FormatQuery to add a WHERE clause to the query that joins each template
 * with its last modifying person.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using System.ComponentModel.DataAnnotations;


namespace Mimerex.WebApp.Models.Admin
{
    /// <summary>
    /// Page model that owns one grid, created with the SD profile type and with exclusion left off.
    /// </summary>
    public class PrintReportTemplatesModel
    {
        public PrintReportTemplatesGrid Grid { get; set; }

        public PrintReportTemplatesModel()
        {
            Grid = new PrintReportTemplatesGrid("WebApp\\PrintReportTemplatesGrid", Models.Grid.WebGrid.GridProfileType.SD);
        }

    }

    public class PrintReportTemplatesGrid : Grid.WebGrid
    {
        public override bool CountTotalItems
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// When true, the select query leaves out templates whose PrintReportTemplateTypeId is the
        /// AssetLabel template type.
        /// </summary>
        public bool ExcludeAssetLabelTemplates {  get; set; }

        /// <summary>
        /// ProfileType and the exclusion flag are assigned before DeclareColumns and LoadState, so
        /// those calls run with the final settings.
        /// </summary>
        public PrintReportTemplatesGrid(string profileName, GridProfileType profileType, bool excludeAssetLabelTemplates = false) : base(profileName)
        {
            ProfileType = profileType;
            ExcludeAssetLabelTemplates = excludeAssetLabelTemplates;
            this.AllowHighlight = true;
            
            DeclareColumns();
            LoadState();
        }
        /// <summary>
        /// Chains to the main constructor with the default profile and exclusion off, so columns
        /// and state are already loaded before the flag is read. A null dictionary, a missing key
        /// or any value other than exactly "True" (for example "true") leaves exclusion off.
        /// </summary>
        public PrintReportTemplatesGrid(System.Collections.Generic.Dictionary<string, string> additionalData) : this("WebApp\\PrintReportTemplatesGrid", Models.Grid.WebGrid.GridProfileType.SD)
        {
            //zvlaststni workflow pro zvlastni nastaveni sloupcu
            string excludeAssetLabelTemplates;
            if (additionalData != null && additionalData.TryGetValue("ExcludeAssetLabelTemplates", out excludeAssetLabelTemplates) && excludeAssetLabelTemplates == "True")
            {
                ExcludeAssetLabelTemplates = true;
            }

        }

        public enum ColumnIds
        {
            Name,
            Description,
            LastModified,
            LastModifiedByPerson,
            CheckBoxSelect
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_PrintReportTemplates_StateString;
        }

        /// <summary>
        /// A null model gives a response built from the grid alone; otherwise the callback model is
        /// passed on as well. Both constructors copy ExcludeAssetLabelTemplates at that moment, so
        /// changing the grid's flag later does not affect a response that already exists.
        /// </summary>
        public override Grid.Callbacks.SelectCallbackResponse GetSelectCallbackResponse(Grid.Callbacks.CallbackModel model)
        {
            if (model == null)
            {
                return new PrintReportTemplatesSelectResponse(this);
            }
            else
            {
                return new PrintReportTemplatesSelectResponse(model, this);
            }
        }

        public override void OnInitialSelect(Grid.Callbacks.SelectCallbackResponse response)
        {
            // bool.ToString yields "True" or "False", which matches the exact string comparison in
            // the dictionary constructor.
            response.AdditionalParameters["ExcludeAssetLabelTemplates"] = ExcludeAssetLabelTemplates.ToString();
        }

        public class PrintReportTemplatesSelectResponse : Grid.Callbacks.SelectCallbackResponse
        {
            /// <summary>
            /// Copy of the grid's flag, taken when the response is constructed.
            /// </summary>
            private bool _excludeAssetLabelTemplates;

            public PrintReportTemplatesSelectResponse(PrintReportTemplatesGrid grid) : base(grid)
            {
                _excludeAssetLabelTemplates = grid.ExcludeAssetLabelTemplates;
            }
            public PrintReportTemplatesSelectResponse(Grid.Callbacks.CallbackModel model, PrintReportTemplatesGrid grid) : base(model, grid)
            {
                _excludeAssetLabelTemplates = grid.ExcludeAssetLabelTemplates;
            }

            /// <summary>
            /// The inner JOIN to tPerson means a template whose LastModifiedByPersonId has no
            /// matching person row is not listed.
            /// </summary>
            protected override void FormatQuery()
            {
                _query = @"
                    SELECT 
                        PRT.id, 
                        PRT.Name, 
                        PRT.Description, 
                        PRT.LastModified, 
                        P.sPerson AS LastModifiedByPerson,
                        P.iPersonId LastModifiedByPersonId,
                        P.PersonPortraitHash LastModifiedByPersonPortraitHash,
                        PRT.PrintReportTemplateTypeId
                    FROM PrintReportTemplate PRT
                    JOIN tPerson P ON P.iPersonId = PRT.LastModifiedByPersonId
";
                if (_excludeAssetLabelTemplates)
                {
                    // The enum value is cast to int and written into the SQL as a literal. The
                    // base query has no WHERE clause, so this is the only filter added here.
                    _query += $" WHERE PRT.PrintReportTemplateTypeId <> {(int)Mimerex.API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.AssetLabel}";
                }
            }
        }

        /// <summary>
        /// The checkbox column comes first, followed by four visible sortable columns whose
        /// ColumnIds names match the query's column aliases. The data columns carry hidden row
        /// values: id (passed with true), and the person id and portrait hash that
        /// CustomViewParameters reads.
        /// </summary>
        public override void DeclareColumns()
        {

            AddCheckboxColumn<ColumnIds>(ColumnIds.CheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
            AddDbColumn(Resources.Localization.Name, ColumnIds.Name, System.Data.SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.Description, ColumnIds.Description, System.Data.SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.ChangedDate, ColumnIds.LastModified, System.Data.SqlDbType.DateTime, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.ChangedBy, ColumnIds.LastModifiedByPerson, System.Data.SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDataColumn("id", true);
            AddDataColumn("LastModifiedByPersonId");
            AddDataColumn("LastModifiedByPersonPortraitHash");
            AddDataColumn("PrintReportTemplateTypeId");
        }
        public override string DefaultSortExpression()
        {
            // Produces "Name ASC".
            return $"{ColumnIds.Name.ToString()} ASC";
        }

        public override System.Collections.Generic.Dictionary<string, object> CustomViewParameters(string dbColumn, System.Collections.Generic.IDictionary<string, object> rowData)
        {
            // Only the changed-by column gets portrait data, built from the row's person id, name
            // and portrait hash. This needs LastModifiedByPersonId and
            // LastModifiedByPersonPortraitHash in rowData, which the query selects and
            // DeclareColumns registers.
            if(dbColumn == ColumnIds.LastModifiedByPerson.ToString())
            {
                return Mimerex.WebApp.Models.Common.PortraitModel.GetPortraitCellData(rowData["LastModifiedByPersonId"], rowData[dbColumn], rowData["LastModifiedByPersonPortraitHash"]);
            }
            else
            {
                return base.CustomViewParameters(dbColumn, rowData);
            }
            
        }
    }

}
