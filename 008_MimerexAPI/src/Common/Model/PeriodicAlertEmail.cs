/*
 * Holds an email's addresses, subject and text along with a list of data rows, and renders those
 * rows as an HTML table while collecting the same cells as a CSV header and CSV rows. Only
 * GetDataTableHtml assigns CsvHeader and CsvRows, so it must run before they are read. Column
 * names and their order come from the first row's keys, with the given system columns left out.
 * Date-only values are printed in the culture's short date form, and other timestamps are
 * converted from UTC to the given time zone first.
 */
using Mimerex.API.Utils;
using Mimerex.Global;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mimerex.API.Common.Model
{
    internal class PeriodicAlertEmail
    {
        public string From { get; set; }

        public string To { get; set; }

        public string Cc { get; set; }

        public string Bcc { get; set; }

        public string Subject { get; set; }

        public string Text { get; set; }

        public List<object> Data { get; set; }

        public List<string> CsvHeader { get; private set; }

        public List<List<string>> CsvRows { get; private set; }

        public string GetDataTableHtml(IEnumerable<string> systemColumns, string timeZone, IFormatProvider dateTimeFormat)
        {
            // If Data is empty, or its first item is not a string-keyed dictionary, first is null.
            IDictionary<string, object> first = Data.FirstOrDefault() as IDictionary<string, object>;

            // With no usable first row, or when every key is a system column (an empty dictionary
            // included), no table is built and CsvHeader and CsvRows keep their old values, which
            // are null on a fresh instance.
            if (first == null || first.Keys.All(k => systemColumns.Contains(k)))
            {
                return "";
            }

            CsvHeader = new List<string>();
            var s = new StringBuilder();
            s.Append(@"<table class=""ticket_table_body ticket_table_font"">
                                    <thead class=""ticket_table_header ticket_table_header_title_font"">
                                        <tr class=""ticket_table_font"">");

            // The header is built from the first row alone, so the cells line up only when every
            // row has the same non-system keys in the same order.
            foreach (var pair in first)
            {
                if (!systemColumns.Contains(pair.Key))
                {
                    s.Append(@"<td class=""ticket_table_header samalert_table_header_title_font"">");
                    s.Append(pair.Key);
                    s.Append(@"</td>");

                    //column header for csv data
                    CsvHeader.Add(pair.Key);
                }
            }

            s.Append("</tr></thead><tbody>");

            CsvRows = new List<List<string>>();

            foreach (var item in Data)
            {
                var csvRow = new List<string>();

                s.Append(@"<tr class=""ticket_table_font"">");

                // Every item must be a string-keyed dictionary, because a null from this cast
                // makes the loop below throw.
                var obj = item as IDictionary<string, object>;

                foreach (var value in obj)
                {
                    if (!systemColumns.Contains(value.Key))
                    {
                        // A null value gives an empty cell in both the HTML and the CSV.
                        string row = "";

                        var rowValue = value.Value;

                        if (rowValue != null)
                        {
                            if (rowValue is DateTime)
                            {
                                var dateTime = (DateTime)rowValue;

                                //Date only
                                if (dateTime.Date == dateTime)
                                {
                                    row = dateTime.ToString("d", dateTimeFormat);
                                }
                                else //DateTime, values stored in DataItem are in UTC timezone 
                                {
                                    dateTime = dateTime.ConvertUtcDateToLocal(timeZone);
                                    row = dateTime.ToStringWithTimeZone(timeZone, dateTimeFormat);
                                }
                            }
                            else
                            {
                                row = rowValue.ToString();
                            }
                        }

                        // Only the HTML cell is encoded; the CSV gets the raw text of the same
                        // value.
                        s.Append($@"<td class=""samalert_table_cell ticket_table_header_title_font"">{StringLib.HtmlEncode2(row)}</td>");

                        csvRow.Add(row);
                    }
                }

                s.Append("</tr>");

                // One CSV row is added per Data item, so CsvRows ends up with Data.Count entries.
                CsvRows.Add(csvRow);
            }

            s.Append("</tbody></table>");

            return s.ToString();
        }
    }
}
