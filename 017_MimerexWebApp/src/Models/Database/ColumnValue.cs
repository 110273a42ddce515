/*
 * Holds one column's value for a form or filter. FetchValue reads the posted parameters for a
 * column and parses them according to the column's SQL type. Bad input is either recorded in a
 * ModelStateDictionary or thrown. The parsed result is returned rather than stored, so callers
 * assign it to Value themselves. Static helpers look up a localized value row, compare two
 * instances by column type, and translate text into the current person's language.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Models.Database
{
	public class ColumnValue
	{
		private object _value;

		public tColumn Column { get; set; }
		public object OriginalValue { get; set; }

		public virtual object Value
		{
			get
			{
				return _value;
			}

			set
			{
				_value = value;
			}
		}

		public bool ValueEnabled
		{
			get;
			set;
		}

		public bool Required
		{
			get; set;
		}

		public virtual object FetchValue(HttpContext context, string variablePrefix, ModelStateDictionary ModelState)
		{
			object valueObject = null;

			// Keys follow the pattern prefix.column.suffix: for prefix "Filter" and column "Price"
			// the reads are "Filter.Price.ValueEnabled" and "Filter.Price.Value". ValueEnabled
			// changes only when that parameter is non-empty; otherwise it keeps its previous
			// state.
			string sColumnValueEnabled = context.GetParam(variablePrefix + "." + Column.sColumn + ".ValueEnabled");

			if (!String.IsNullOrEmpty(sColumnValueEnabled))
			{
				ValueEnabled = GetBoolValue(sColumnValueEnabled);
			}

			string sColumnValueId = variablePrefix + "." + Column.sColumn + ".Value";
			string columnValue = context.GetParam(sColumnValueId);

			// For every supported type, an empty or missing parameter leaves the result null. When
			// parsing fails and ModelState is given, the error is recorded against the value key
			// and an Exception holding the raw text is returned as a marker in place of a value.
			// Without ModelState, a FormatException is thrown.
			switch (Column.DbType)
				{
					case System.Data.SqlDbType.Int:
						if (!String.IsNullOrEmpty(columnValue))
						{
							int intVal;
							if (Int32.TryParse(columnValue, out intVal))
							{
								valueObject = intVal;
							}
							else
							{
								if (ModelState != null)
									ModelState.AddModelError(sColumnValueId, Resources.Localization.EnterNumberInRightFormatSentence);
								else
									throw new FormatException(this.Column.sTitle + Resources.Localization.EnterNumberInRightFormat);

								valueObject = new Exception(columnValue);
							}
						}
						break;

					case System.Data.SqlDbType.Float:
						if (!String.IsNullOrEmpty(columnValue))
						{
							try
							{
								// Parsing follows the current person's locale, so the accepted
								// decimal separator depends on that locale.
								valueObject = columnValue.ToDoubleValue(PersonPrincipal.CurrentPerson.LocaleId());
							}
							catch (FormatException ex)
							{
								valueObject = new Exception(columnValue);
								if (ModelState != null)
									ModelState.AddModelError(sColumnValueId, Resources.Localization.EnterNumberInRightFormatSentence);
								else
									throw new FormatException(this.Column.sTitle + Resources.Localization.EnterNumberInRightFormat, ex);
							}
						}
						break;

					case System.Data.SqlDbType.NVarChar:
						if (!String.IsNullOrEmpty(columnValue))
						{
							// Line endings are normalized, so "a\r\nb" is returned as "a\nb".
							valueObject = columnValue.ReplaceLineEndings("\n");
						}
						break;

					case System.Data.SqlDbType.Bit:
						if (!String.IsNullOrEmpty(columnValue))
						{
							valueObject = GetBoolValue(columnValue);
						}
						break;

					case System.Data.SqlDbType.DateTime:
						CustomDateTimeModel dataTime = new CustomDateTimeModel(context, sColumnValueId);
						if (dataTime.HasValue)
						{
							if (dataTime.Validate())
							{
								valueObject = dataTime.Value;
							}
							else
							{
								valueObject = new Exception(columnValue);
								if (ModelState != null)
									ModelState.AddModelError(sColumnValueId, Resources.Localization.InvalidFormat);
								else
									throw new FormatException(Resources.Localization.InvalidFormat);
							}
						}
						break;

					case System.Data.SqlDbType.Date:
						CustomDateTimeModel date = new CustomDateTimeModel(context, sColumnValueId);
					// Unlike the DateTime case, a plain date is taken without timezone conversion.
					date.NoTimezoneConversion = true;
						if (date.HasValue)
						{
							if (date.Validate())
							{
								valueObject = date.Value;
						}
							else
							{
								valueObject = new Exception(columnValue);
								if (ModelState != null)
									ModelState.AddModelError(sColumnValueId, Resources.Localization.InvalidFormat);
								else
									throw new FormatException(Resources.Localization.InvalidFormat);
							}
						}
						break;

					default:
						throw new NotSupportedException();

				}


				return valueObject;
		}

		/// <summary>
		/// The check is case-sensitive: "true" and "true,false" give true, while "True" and "false"
		/// give false. Null or empty text gives defaultValue.
		/// </summary>
		public static bool GetBoolValue(string text, bool defaultValue = false)
		{
			if (String.IsNullOrEmpty(text))
				return defaultValue;
			return text == "true" || text.Split(',')[0] == "true";
		}

		public static tColumnValue Get(int id)
		{
			using (ScopeInfo scope = ConnectionScope.Get())
			{
				// Returns the row for the id in the current person's locale, or null when none
				// matches.
				return scope.Connection.Query<tColumnValue>("select * from vColumnValueLoc where iColumnValueId=@id and ColumnValueLocaleId = @columnValueLocaleId",
						   new { id, columnValueLocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction).FirstOrDefault();
			}
		}

		public static bool AreSameValues(ColumnValue a, ColumnValue b)
		{
			// Values of different column types, or a missing value on either side, never count as
			// equal.
			if (a.Column.ColumnType != b.Column.ColumnType || a.Value == null || b.Value == null)
				return false;

			try
			{
				// A cast that does not match the boxed type throws InvalidCastException. It is
				// caught below and reported as not equal.
				if (a.Column.ColumnType == tColumn.ColumnTypeValue.Int || a.Column.ColumnType == tColumn.ColumnTypeValue.IntWithValueList || a.Column.ColumnType == tColumn.ColumnTypeValue.User)
					return (int)a.Value == (int)b.Value;
				else if (a.Column.ColumnType == tColumn.ColumnTypeValue.Float)
					return (double)a.Value == (double)b.Value;
				else if (a.Column.ColumnType == tColumn.ColumnTypeValue.DateTime || a.Column.ColumnType == tColumn.ColumnTypeValue.Date)
					return (DateTime)a.Value == (DateTime)b.Value;
				else if (a.Column.ColumnType == tColumn.ColumnTypeValue.Nvarchar || a.Column.ColumnType == tColumn.ColumnTypeValue.NvarcharWithValueList)
					return (string)a.Value == (string)b.Value;
			}
			catch (System.Exception)
			{
				return false;
			}

			// Types not listed above fall back to value equality of the boxed objects.
			return a.Value.Equals(b.Value);
		}

		public static string TranslateValue(string value)
		{
			List<string> valueList = new List<string>() { value };

			// The single value is translated into the two-letter language of the current person's
			// locale, such as "en" for an English locale, and the one result is returned.
			List<string> resultList = Mimerex.API.Common.Translations.Translate(valueList, new CultureInfo(PersonPrincipal.CurrentPerson.LocaleId()).TwoLetterISOLanguageName);
			return resultList[0]; 
		}
	}
}
