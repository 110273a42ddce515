/*
 * Specializes ColumnValue for custom columns that hold either text or an integer id of a
 * predefined value. The Value setter accepts only values that match the column's type, and
 * FetchValue parses posted form input. The display members turn a stored value into its localized
 * text by querying vColumnValueLoc. Static helpers suggest candidate values and fetch one value
 * row by column and text, both in the current person's locale.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Mappers.Common;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.Database
{
	public class ColumnValueWithCustom : ColumnValue
	{
		public override object Value
		{
			get
			{
				return base.Value;
			}

			set
			{
				// Null is always accepted. A string is accepted only for an NVarChar column and an
				// int only for an Int column, so assigning 5 to an NVarChar column throws
				// ArgumentException.
				if (value == null)
				{
					base.Value = null;
					return;
				}
				if (value is string && Column.DbType == System.Data.SqlDbType.NVarChar)
				{
					base.Value = (string)value;
					return;
				}
				else if (value.GetType() == typeof(int?) || value.GetType() == typeof(int))
				{
					if (Column.DbType == System.Data.SqlDbType.Int)
					{
						base.Value = value;
						return;
					}
				}
				throw new ArgumentException();
			}
		}

		public override object FetchValue(HttpContext context, string variablePrefix, ModelStateDictionary ModelState)
		{
			// The value is read from prefix.column itself, without the ".Value" suffix the base
			// class uses. Parse failures throw instead of going into ModelState, which is not used
			// here, and only Int and NVarChar columns are supported.
			string columnValue = context.GetParam(variablePrefix + "." + Column.sColumn);
			object value = null;

			string sColumnValueEnabled = context.GetParam(variablePrefix + "." + Column.sColumn + ".ValueEnabled");

			if (!String.IsNullOrEmpty(sColumnValueEnabled))
			{
				ValueEnabled = GetBoolValue(sColumnValueEnabled);
			}

			switch (Column.DbType)
				{
					case System.Data.SqlDbType.Int:
						if (!String.IsNullOrEmpty(columnValue))
						{
							int intVal;
							if (Int32.TryParse(columnValue, out intVal))
							{
								value = intVal;
							}
							else
							{
								throw new FormatException(this.Column.sColumn);
							}
						}
						break;

					case System.Data.SqlDbType.NVarChar:
						if (!String.IsNullOrEmpty(columnValue))
						{
							value = columnValue.ReplaceLineEndings("\n");
						}
						break;

					default:
						throw new NotSupportedException();
				}

				return value;
		}

		public string DisplayValue
		{
			get
			{
				if (Value != null)
				{
					if (Column.DbType == System.Data.SqlDbType.NVarChar)
					{
						// Text is looked up as a stored value of this column, and the raw text is
						// shown when no localized row exists. For other column types, the int is
						// treated as a value id.
						return GetStringValue((string)Value, Column.iColumnId) ?? (string)Value;
					}
					else
					{
						return GetIndexedValue((int)Value);
					}
				}

				return null;
			}
		}

		public static string GetStringValue(string value, int columnId, int? localeId = null)
		{
			using (ScopeInfo scope = ConnectionScope.Get())
			{
				// Returns the first localized text for this column and stored text, or null. A
				// given localeId overrides the current person's locale.
				return scope.Connection.Query<string>("select LocalizedColumnValue from vColumnValueLoc where mColumnValue=@value and liColumnId=@columnId and ColumnValueLocaleId = @columnValueLocaleId",
							new { value, columnId, columnValueLocaleId = localeId.HasValue? localeId.Value: PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction).FirstOrDefault();
			}
		}

		public static string GetIndexedValue(int index, int? localeId = null)
		{
			using (ScopeInfo scope = ConnectionScope.Get())
			{
				return scope.Connection.Query<string>("select LocalizedColumnValue from vColumnValueLoc where iColumnValueId=@id and ColumnValueLocaleId = @columnValueLocaleId",
							new { id = index, columnValueLocaleId = localeId.HasValue ? localeId.Value : PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction).FirstOrDefault();
			}
		}

		public string DisplayValueLocalized(int? localeId)
		{
			if (Value != null)
			{
				if (Column.DbType == System.Data.SqlDbType.NVarChar)
				{
					return GetStringValue((string)Value, Column.iColumnId, localeId) ?? (string)Value;
				}
				else
				{
					return GetIndexedValue((int)Value, localeId);
				}
			}

			return null;
		}

		public static IEnumerable<tColumnValue> SuggestValues(int id, int? sectionId, string query, int top = 100)
		{
			// The id, section, query and limit are passed on to CustomColumn.SuggestValues. Select
			// maps results lazily, so mapping runs only when the sequence is enumerated.
			var values = CustomColumn.SuggestValues(id, sectionId, query, PersonPrincipal.CurrentPerson.LocaleId(), top);
			return values.Select(v => ColumnMapper.ToTColumnValue(v));
		}

		public static tColumnValue Get(int columnId, string value)
		{
			using (ScopeInfo scope = ConnectionScope.Get())
			{
				// Matches on column, stored text and the current person's locale, and returns null
				// when no row exists.
				return scope.Connection.Query<tColumnValue>("select * from vColumnValueLoc where liColumnId = @columnId and mColumnValue=@value and ColumnValueLocaleId = @columnValueLocaleId",
						   new { columnId, value, columnValueLocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction).FirstOrDefault();
			}
		}
	}
}
