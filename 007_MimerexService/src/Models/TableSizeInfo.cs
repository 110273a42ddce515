/*
 * Parses text size figures into numbers: Data after TrimIfEndsWith(" KB") and Rows, each with
 * double.TryParse in the current culture, giving 0 for unparseable text.
 */
using Mimerex.API.Utils;

namespace Mimerex.Service.Models;

public class TableSizeInfo
{
	public required string Data { get; set; }
	public required string Rows { get; set; }

	public string? Name { get; set; }
	public string? Reserved { get; set; }
	public string? Index_size { get; set; }
	public string? Unused { get; set; }

	public double TotalTableSizeInKB
	{
		get
		{
			if (!double.TryParse(this.Data.TrimIfEndsWith(" KB"), out double totalTableSize))
			{
				return 0;
			}

			return totalTableSize;
		}
	}

	public double RowCount
	{
		get
		{
			if (!double.TryParse(this.Rows, out double rowCount))
			{
				return 0;
			}

			return rowCount;
		}
	}

	/// <summary>
	/// A parsed Data of 2048 gives 2 MB.
	/// </summary>
	public double TotalTableSizeInMB => this.TotalTableSizeInKB / 1024;
}
