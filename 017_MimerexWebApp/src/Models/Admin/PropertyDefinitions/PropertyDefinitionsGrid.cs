/*
 * Lists property definitions in a sortable admin grid with a checkbox column and a total item
 * count. The constructor declares the columns first and then loads the saved grid state for the
 * profile name. Each select callback creates a PropertyDefinitionsSelectResponse, whose
 * FormatQuery sets the SQL that supplies the rows. The query's column aliases carry the same names
 * as the ColumnIds members and data columns declared here.
 */
namespace Mimerex.WebApp.Models.Admin.PropertyDefinitions;

using System.Data;
using Infrastructure.Attributes;
using Models.Grid;
using static Models.Grid.ColumnDefinition;
using Grid.Callbacks;
using Resources;

[AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager")]
public class PropertyDefinitionsGrid : WebGrid
{
    /// <summary>
    /// This value is passed to the WebGrid base as the grid's profile name.
    /// </summary>
    public const string PROFILE_NAME = "Admin\\PropertyDefinitionsGrid";

    public override bool CountTotalItems => true;

    public PropertyDefinitionsGrid() : base(PROFILE_NAME)
    {
        AllowHighlight = true;
        DeclareColumns();
        LoadState();
    }

    public PropertyDefinitionsGrid(Dictionary<string, string> additionalData) : this()
    {
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    /// <summary>
    /// The starting profile value is the localized state string for this grid.
    /// </summary>
    public override string GetInitialProfileValue()
    {
        return Localization.Admin_PropertyDefinitions_StateString;
    }

    /// <summary>
    /// Without a callback model, the response is built from the grid alone; with one, it is built
    /// from both.
    /// </summary>
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel? model)
    {
        return model == null
            ? new PropertyDefinitionsSelectResponse(this)
            : new PropertyDefinitionsSelectResponse(model, this);
    }

    /// <summary>
    /// The member names serve as column keys. Property through ColumnName, plus KindId and
    /// KindDataTypeId, match aliases in the query, so renaming a member needs the same change in
    /// the SQL.
    /// </summary>
    public enum ColumnIds
    {
        cCheckBoxSelect,
        Empty,
        Property,
        Order,
        IsSystem,
        DataType,
        NumberOfObjectsKinds,
        KindId,
        KindDataTypeId,
        IconId,
        Category,
        ColumnName
    }

    public override void DeclareColumns()
    {
        // The selection checkbox column has no filter, is centred and carries the
        // permanent-checkbox flag.
        AddCheckboxColumn(ColumnIds.cCheckBoxSelect,
            EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter |
            EGridListHeaderDataFlag.gccfPermanentCheckbox);
        AddDbColumn(Localization.Property, ColumnIds.Property, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.Order2, ColumnIds.Order, SqlDbType.Int, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.System, ColumnIds.IsSystem, SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.DataType, ColumnIds.DataType, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.NumberOfObjectsKinds, ColumnIds.NumberOfObjectsKinds, SqlDbType.Int, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.Category, ColumnIds.Category, SqlDbType.NVarChar,
            flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.Column, ColumnIds.ColumnName, SqlDbType.NVarChar,
            flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

        // KindId, KindDataTypeId and Unique are added as data columns, named like the query
        // aliases KindId, KindDataTypeId and [Unique]. Only KindId passes true.
        AddDataColumn(nameof(ColumnIds.KindId), true);
        AddDataColumn(nameof(ColumnIds.KindDataTypeId));
        AddDataColumn("Unique");
    }

    public override string DefaultSortExpression()
    {
        // The default sort is on the Property alias, which is txtName, in ascending order.
        return "[Property] ASC";
    }

    public class PropertyDefinitionsSelectResponse : SelectCallbackResponse
    {
        public PropertyDefinitionsSelectResponse(PropertyDefinitionsGrid grid) : base(grid)
        {
        }

        public PropertyDefinitionsSelectResponse(CallbackModel model, PropertyDefinitionsGrid grid) : base(model, grid)
        {
        }


        protected override void FormatQuery()
        {
            // The inner join keeps only kinds with a matching KindDataType row, one row each.
            // IsSystem is 1 when intKindCode is set. NumberOfObjectsKinds counts distinct linked
            // classes in ClassKind that have a DefaultObjectTemplateNodeId: links to classes 5, 5
            // and 8, where only 5 has one, give 1.
            _query = @"
                SELECT 
	                intKindId as KindId, 
                    bolUnique as [Unique], 
	                txtName as Property, 
	                DataTypeName as DataType, 
	                intOrder as [Order],
	                K.KindDataTypeId,
                    K.Category as [Category],
	                IsSystem = cast((case when intKindCode is not null then 1 else 0 end) as bit),
	                (
		                select COUNT(DISTINCT ck.ClassId)
	                        from ClassKind ck
		                    join tblClass c on c.intClassId = ck.ClassId and c.DefaultObjectTemplateNodeId is not null
		                where ck.KindId = K.intKindId
	                )  as NumberOfObjectsKinds,
                    ColumnName
	                FROM tblKind K
		                JOIN KindDataType KDT ON KDT.KindDataTypeId=K.KindDataTypeId";
        }
    }
}
