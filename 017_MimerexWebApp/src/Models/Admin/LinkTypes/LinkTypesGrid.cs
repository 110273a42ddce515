/*
 * Admin grid of link types read from the NodeRelationType table. The constructor declares the
 * columns and then loads saved state under PROFILE_NAME, and callbacks get their SQL from the
 * nested LinkTypesSelectResponse. Cardinality text is produced in the SQL from localized strings.
 * CustomViewParameters turns raw LineStyle and LineColor values into a drawn sample line and a
 * localized style name. The health-impact column appears only with Sd activation.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System.Data;

namespace Mimerex.WebApp.Models.Admin.LinkTypes;

[AccessAuthorize(Roles = Roles.AssetRelationsManager + ", " + Roles.Administrator + ", " + Roles.AssetAdministrator + ", " + Roles.SettingsManager)]
public class LinkTypesGrid : WebGrid
{
    public const string PROFILE_NAME = ADMIN_GRIDSTATE_CN + "\\" + "LinkTypesGridList";


    public enum ColumnIds
    {
        /// <summary>Identifikátor řádku</summary>
        [ColumnId("id")]
        id,
        /// <summary>Jméno typu vazby v jednom směru</summary>
        [ColumnId("BeginName")]
        BeginName,
        /// <summary>Jméno typu vazby v opačném směru</summary>
        [ColumnId("EndName")]
        EndName,
        /// <summary>Vlastnost vazby, zda je orientovaná, nebo ne</summary>
        [ColumnId("Directional")]
        Directional,
        /// <summary>Vlastnost povolující vytváření vazby mezi objekty a vytváření cyklů (cyklic/lacyclic)</summary>
        [ColumnId("Cyclic")]
        Cyclic,
        /// <summary>Typ vazby: 1:N/N:M</summary>
        [ColumnId("OneToMany")]
        OneToMany,
        /// <summary>Styl čáry (puntíky, čáry, plná)</summary>
        [ColumnId("LineStyle")]
        LineStyle,
        /// <summary>Barva linky</summary>
        [ColumnId("LineColor")]
        LineColor,
        /// <summary>
        /// Line has no stored data. The query returns an empty string for it, and
        /// CustomViewParameters renders the cell from LineStyle and LineColor.
        /// </summary>
        [ColumnId("Line")]
        Line,
        /// <summary>Ovlivňuje zdraví cílového objektu</summary>
        [ColumnId("AffectsNodeHealth")]
        AffectsNodeHealth,
    }


    public override bool CountTotalItems => true;


    /// <summary>
    /// Konstruktor výchozí nastavení.
    /// </summary>
    public LinkTypesGrid() : base(PROFILE_NAME)
    {
        this.AllowHighlight = true;

        DeclareColumns();

        LoadState();
    }

    /// <summary>
    /// additionalData is ignored, so construction is the same as with the parameterless
    /// constructor.
    /// </summary>
    public LinkTypesGrid(Dictionary<string, string> additionalData) : this() { }


    /// <summary>
    /// Deklarace dostupných sloupců mřížky mimo sloupců dynamických.
    /// </summary>
    public override void DeclareColumns()
    {
        this.AddDbColumn(Localization.BeginName, ColumnIds.BeginName, SqlDbType.NVarChar);
        this.AddDbColumn(Localization.EndName, ColumnIds.EndName, SqlDbType.NVarChar);
        this.AddDbColumn(Localization.Directional, ColumnIds.Directional, SqlDbType.Bit);
        this.AddDbColumn(Localization.AllowCycles, ColumnIds.Cyclic, SqlDbType.Bit);
        this.AddDbColumn(Localization.Cardinality, ColumnIds.OneToMany, SqlDbType.NVarChar);
        // Line goes through a custom HTML cell fed the markup built in CustomViewParameters.
        // LineStyle goes through a string cell fed the localized style name.
        this.AddDbColumn(Localization.Line, ColumnIds.Line, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/CustomHtmlCell.cshtml", flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
        this.AddDbColumn(Localization.LineStyle, ColumnIds.LineStyle, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/StringCell.cshtml", flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
        this.AddDbColumn(Localization.LineColor, ColumnIds.LineColor, SqlDbType.NVarChar);

        // Without Sd activation the health column is not declared, though the query still selects
        // AffectsNodeHealth.
        if (ActivationHelper.IsSdActivated)
        {
            this.AddDbColumn(Localization.EndObjectHealthIsAffectedByBeginObjectHealth, ColumnIds.AffectsNodeHealth, SqlDbType.Bit);
        }

        // LineStyle and LineColor are also read from rowData by CustomViewParameters for both line
        // cells.
        AddDataColumn("id", true);
        AddDataColumn("NodeRelationTypeBehaviorId");
        AddDataColumn("LineStyle");
        AddDataColumn("LineColor");
    }

    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        if (dbColumn == ColumnIds.Line.DatabaseName)
        {
            // For LineStyle dashed and LineColor #ff0000 this yields border-top: 2px dashed
            // #ff0000. HtmlEncode turns quotes into entities, so a value cannot close the
            // single-quoted style attribute.
            return new()
            {
                { "Html", $"<div style='border-top: 2px {System.Net.WebUtility.HtmlEncode(rowData["LineStyle"]?.ToString())} {System.Net.WebUtility.HtmlEncode(rowData["LineColor"]?.ToString())};' class='link-type-line'></div>" },
                { "AddClass", "link-type-cell" }
            };
        }

        if (dbColumn == ColumnIds.LineStyle.DatabaseName)
        {
            var val = String.Empty;
            var tmp = new Dictionary<string, object>();

            // Only dotted, dashed and solid map to localized names. Any other value, or null,
            // leaves the cell text empty.
            switch (rowData["LineStyle"]?.ToString())
            {
                case "dotted":
                    val = Localization.Dotted;
                    break;
                case "dashed":
                    val = Localization.Dashed;
                    break;
                case "solid":
                    val = Localization.Solid;
                    break;
            }

            tmp.Add("value", val);
            return tmp;

        }

        return base.CustomViewParameters(dbColumn, rowData);
    }

    /// <summary>
    /// ColumnIds.BeginName interpolates as its enum name, which matches its database column, so
    /// this gives [BeginName] ASC.
    /// </summary>
    public override string DefaultSortExpression() => $"[{ColumnIds.BeginName}] ASC";

    public override bool EmptyInitialSelect() => true;

    public override string GetInitialProfileValue() => Localization.Admin_LinkTypes_StateString;

    /// <summary>
    /// Without a callback model the response is built from the grid alone. Otherwise the model is
    /// passed along too.
    /// </summary>
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel? model)
    {
        return (model is null
            ? new LinkTypesSelectResponse(this)
            : new LinkTypesSelectResponse(model, this));
    }

    public class LinkTypesSelectResponse : SelectCallbackResponse
    {
        public LinkTypesSelectResponse(LinkTypesGrid grid) : base(grid) { }
        public LinkTypesSelectResponse(CallbackModel model, LinkTypesGrid grid) : base(model, grid) { }

        /// <summary>
        /// OneToMany = 1 yields the localized one-to-many label, and any other value, including
        /// NULL, yields the many-to-many label. Single quotes in the labels are doubled to keep the
        /// SQL literal intact, so l'un becomes 'l''un', and a null label becomes ''. Line is
        /// selected as an empty placeholder.
        /// </summary>
        protected override void FormatQuery()
        => _query = $@"
                select
                    id, 
                    BeginName,
                    EndName,
                    Directional,
                    Cyclic,
                    case when OneToMany = 1 then '{Localization.OneToMany?.Replace("'", "''")}' else '{Localization.ManyToMany?.Replace("'", "''")}' end OneToMany,
                    NodeRelationTypeBehaviorId,
                    LineStyle,
                    LineColor,
                    '' Line,
                    AffectsNodeHealth
                from NodeRelationType";
    }
}
