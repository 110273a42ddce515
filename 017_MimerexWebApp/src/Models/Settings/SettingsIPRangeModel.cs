/*
 * Edits IntegratedAuthIpRange rows, which store each end of a range as a number. Get turns the
 * stored numbers into dotted address strings for the form. Save turns the strings back through
 * Person.IPStringToLong and inserts or updates, and Delete removes rows by an id list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models.Settings;

using Models.Database;

public class SettingsIPRangeModel : IntegratedAuthIpRange
{
	public bool UseOneAddress { get; set; }
	public string FromIPAddress { get; set; }
	public string ToIPAddress { get; set; }

	public static SettingsIPRangeModel Get(int id)
	{
		var rec = new SettingsIPRangeModel();

		// An id of zero or below returns an empty model for a new range.
		if (id > 0)
		{
			using (var scope = ConnectionScope.Get())
			{
				rec = scope.Connection
					.Query<SettingsIPRangeModel>("select * from IntegratedAuthIpRange where id = @id", new { id })
					.FirstOrDefault();

				// The number's four bytes are reversed from BitConverter's order to build the
				// address. On a little-endian host, 3232235777 gives bytes 01 01 A8 C0, reversed
				// to C0 A8 01 01, which is 192.168.1.1.
				rec.FromIPAddress = new IPAddress(BitConverter.GetBytes((int)rec.FromIP!.Value).Reverse().ToArray()).ToString();
				rec.ToIPAddress = new IPAddress(BitConverter.GetBytes((int)rec.ToIP!.Value).Reverse().ToArray()).ToString();
				rec.UseOneAddress = rec.ToIPAddress == rec.FromIPAddress;
			}
		}

		return rec;
	}

	public static IEnumerable<SettingsIPRangeModel> GetIPRanges()
	{
		var list = new List<SettingsIPRangeModel>();

		using (var scope = ConnectionScope.Get())
		{
			list = scope.Connection
				.Query<SettingsIPRangeModel>("select * from IntegratedAuthIpRange")
				.ToList();
		}

		return list;
	}

	public static bool Delete(string ids)
	{
		var rangeIds = ids.ToIntList();
		// An empty id list returns false without touching the database.
		if (rangeIds.Count() == 0)
		{
			return false;
		}

		using (var scope = ConnectionScope.Get())
		{
			var query = "delete from IntegratedAuthIpRange where id in @rangeIds";

			scope.Connection.Execute(query, new { rangeIds });
		}

		return true;
	}

	public static bool Save(SettingsIPRangeModel model)
	{
		using (var scope = ConnectionScope.Get())
		{
			model.FromIP = Person.IPStringToLong(model.FromIPAddress);
			// With a single address, ToIPAddress is ignored and both ends get the From value.
			if (model.UseOneAddress)
			{
				model.ToIP = Person.IPStringToLong(model.FromIPAddress);
			}
			else
			{
				model.ToIP = Person.IPStringToLong(model.ToIPAddress);
			}

			// An id of 0 means a new row; the generic type argument makes Dapper.Contrib map the
			// model to the IntegratedAuthIpRange table.
			if (model.id == 0)
			{
				scope.Connection.Insert<IntegratedAuthIpRange>(model, scope.Transaction);
			}
			else
			{
				scope.Connection.Update<IntegratedAuthIpRange>(model, scope.Transaction);
			}
		}

		return true;
	}
}
