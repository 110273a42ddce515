/*
 * Defines an administration grid that lists selected application properties with their names and
 * values. The constructor declares a checkbox, a Name column, a Value column and an id data
 * column, then loads the default state. Selection callbacks go through a nested response whose
 * query reads tProperty, limited to the names in EditableProperties. The grid counts total items
 * and sorts by name by default.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Admin.Settings.AdvancedModel;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure.Attributes;

namespace Mimerex.WebApp.Models.Admin.Settings
{
	[AccessAuthorize(Roles = "Administrator, SettingsManager")]
	public class AdvancedGrid : WebGrid
	{
		public override bool CountTotalItems => true;

		public const string PROFILE_NAME = "Admin\\AdvancedGrid";

		public AdvancedGrid() : base(PROFILE_NAME)
		{
			AllowHighlight = true;
			ShowViews = false;

			DeclareColumns();
			LoadDefaultState();
		}

		public AdvancedGrid(Dictionary<String, String> additionalData) : this() 
		{
		}

		public override Boolean EmptyInitialSelect()
		{
			return true;
		}

		public override string GetInitialProfileValue()
		{
			return Localization.Admin_Settings_Advanced_StateString;
		}

		/// <summary>
		/// A null callback model gives a response built from the grid alone; otherwise the
		/// callback's settings are passed along too.
		/// </summary>
		public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
		{
			if (model == null)
			{
				return new AdvancedSelectResponse(this);
			}
			return new AdvancedSelectResponse(model, this);
		}

		public override void DeclareColumns()
		{
			AddCheckboxColumn<ColumnIds>(ColumnIds.CheckBoxSelect,
				ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);

			AddDbColumn(Localization.Name, ColumnIds.Name, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn(Localization.Value, ColumnIds.Value, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

			AddDataColumn("id", true);
		}

		public override string DefaultSortExpression()
		{
			// Sorts on the [Name] alias produced by the select query.
			return "[Name] ASC";
		}

		public enum ColumnIds
		{
			Name,
			Value,
			CheckBoxSelect
		}

		public class AdvancedSelectResponse : SelectCallbackResponse
		{
			public AdvancedSelectResponse(AdvancedGrid grid) : base(grid)
			{
			}

			public AdvancedSelectResponse(CallbackModel model, AdvancedGrid grid) : base(model, grid)
			{
			}

			protected override void FormatQuery()
			{
				// SQL Server's CONCAT treats NULL as an empty string, so Value shows whichever
				// typed columns are filled. For example, a property with only bPropertyValue = 1
				// shows "1". The IN list is built from EditableProperties, so names A and B give
				// ('A','B').
				_query = @"
                    select 
                        id,
	                    sProperty [Name],
	                    concat(sPropertyValue, CAST(bPropertyValue AS VARCHAR), CAST(iPropertyValue AS VARCHAR), CAST(nPropertyValue AS VARCHAR), CAST(dPropertyValue AS VARCHAR)) AS [Value]
                    from tProperty
                    where sProperty in ('" + String.Join("','", EditableProperties.Select(p => p.DbName)) + @"')
                    ";
			}
		}
	}
}
