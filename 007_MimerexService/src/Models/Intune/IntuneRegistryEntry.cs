/*
 * Maps an application entry to an uninstall table row whose hash is a SHA-1 digest of a CSV
 * signature of path, name, version and publisher.
 */
using Mimerex.API.Common.Model.Database;
using System.Security.Cryptography;
using System.Text;

namespace Mimerex.Service.Models.Intune;

internal class IntuneRegistryEntry
{
	public string Name { get; set; } = "";
	public string Version { get; set; } = "";
	public string Publisher { get; set; } = "";
	public string Path { get; set; } = "";

	public tblRegUninstall ToTableModel()
	{
		var reg = new tblRegUninstall
		{
			txtDisplayName = this.Name,
			txtDisplayVersion = this.Version,
			txtPublisher = this.Publisher,
			txtPath = this.Path,
			Hash = this.CalculateHash(),
			lintRootRegKeyId = 256
		};
		return reg;
	}

	private static string CsvFormat(string? value)
	{
		if (string.IsNullOrEmpty(value))
		{
			// Empty or null fields still emit their separator, so field positions stay fixed; Path
			// "a" with an empty Name begins the signature with "a" quoted, then two semicolons.
			return ";";
		}

		return "\"" + value.Replace("\"", "\"\"") + "\";";
	}

	private string CreateCsvSignature()
	{
		var builder = new StringBuilder();
		builder.Append(CsvFormat(this.Path)).Append(CsvFormat(this.Name)).Append(CsvFormat(this.Version))
			.Append(CsvFormat(this.Publisher));

		return builder.ToString();
	}

	public byte[] CalculateHash()
	{
		// The UTF-16 little-endian bytes are hashed, so any change to field order, quoting or
		// encoding changes every stored hash.
		var inputBytes = Encoding.Unicode.GetBytes(CreateCsvSignature());
		return System.Security.Cryptography.SHA1.HashData(inputBytes);
	}
}

/// <summary>
/// Marker attribute with no members, allowed only on properties.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class IntuneFieldAttribute: Attribute
{
    
}
