/*
 * Defines the administrator-only grid listing IP address ranges from the IntegratedAuthIpRange
 * table. It has a selection checkbox, from and to address columns, and the row id as a data
 * column. Both constructors declare the columns and then load the saved grid state under
 * PROFILE_NAME. IntegratedAuthenticationResponse supplies the select query for the grid's
 * callbacks. CustomViewParameters turns each stored numeric address into dotted text before the
 * string cell view renders it.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using u = Mimerex.WebApp.Resources.Localization;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;

namespace Mimerex.WebApp.Models.Settings;

[AccessAuthorize(Roles = "Administrator")]
public class IntegratedAuthenticationGrid: WebGrid
{
	public enum ColumnIds
	{
		FromIP,
		ToIP,
		cCheckBoxSelect
	}

	public const string PROFILE_NAME = "WA\\IntegratedAuthenticationList";

	public override bool CountTotalItems => true;

	/// <summary>
	/// additionalData is not used, so this constructor does the same as the parameterless one.
	/// </summary>
	public IntegratedAuthenticationGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
	{
		AllowHighlight = true;
		ShowViews = false;
		DeclareColumns();
		LoadState();
	}

	public IntegratedAuthenticationGrid() : base(PROFILE_NAME)
	{
		AllowHighlight = true;
		ShowViews = false;
		DeclareColumns();
		LoadState();
	}

	public override bool EmptyInitialSelect()
	{
		return true;
	}

	public override string GetInitialProfileValue()
	{
		return u.Admin_IntegratedAuthentication_StateString;
	}

	public override void DeclareColumns()
	{
		AddCheckboxColumn(ColumnIds.cCheckBoxSelect, Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
		AddDbColumn(u.From, ColumnIds.FromIP, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/StringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
		AddDbColumn(u.ToDate2, ColumnIds.ToIP, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/StringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

		// id is fetched with each row but has no visible column.
		AddDataColumn("id");
	}

	/// <summary>
	/// Only FromIP and ToIP are rewritten; every other column falls through to the base parameters.
	/// </summary>
	public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
	{
		if (dbColumn == "FromIP")
		{
			return new Dictionary<string, object>() { { "value", ConvertIP(rowData["FromIP"]) } };
		}
		else if (dbColumn == "ToIP")
		{
			return new Dictionary<string, object>() { { "value", ConvertIP(rowData["ToIP"]) } };
		}

		return base.CustomViewParameters(dbColumn, rowData);
	}

	/// <summary>
	/// The stored value is parsed as a long and cast to int, which keeps the low 32 bits. On a
	/// little-endian machine GetBytes yields the low byte first, so reversing gives network order.
	/// Example: 3232235777 casts to -1062731519, whose bytes 01 01 A8 C0 reverse to C0 A8 01 01,
	/// shown as 192.168.1.1.
	/// </summary>
	private static string ConvertIP(object ip)
	{
		var bytes = BitConverter.GetBytes((int)long.Parse(ip.ToString()));
		var address = new IPAddress(bytes.Reverse().ToArray());
		return address.ToString();
	}

	public override string DefaultSortExpression()
	{
		// Produces "FromIP asc".
		return string.Format("{0} asc", ColumnIds.FromIP);
	}

	/// <summary>
	/// Without a callback model, the response is built from the grid alone.
	/// </summary>
	public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model = null)
	{
		if (model == null)
		{
			return new IntegratedAuthenticationResponse(this);
		}
		return new IntegratedAuthenticationResponse(model, this);
	}
}

public class IntegratedAuthenticationResponse : SelectCallbackResponse
{
	public IntegratedAuthenticationResponse(IntegratedAuthenticationGrid grid)
		: base(grid)
	{
	}

	public IntegratedAuthenticationResponse(CallbackModel model, IntegratedAuthenticationGrid grid)
		: base(model, grid)
	{
	}

	protected override void FormatQuery()
	{
		_query = "select id, FromIP, ToIP from IntegratedAuthIpRange";
	}
}
