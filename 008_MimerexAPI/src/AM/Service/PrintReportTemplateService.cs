/*
 * Derives a numeric print report template type from uploaded template text. HTML templates are
 * read from an @Model.PrintTemplateType assignment, and report text files from a "type =" line;
 * known names map to 1–6 and unknown names to 1. It also reads uploaded content from a stream and
 * checks HTML for an image tag bound to the asset code.
 */
using System.Text.RegularExpressions;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service;

namespace Mimerex.API.AM.Service;

public class PrintReportTemplateService() : ServiceBase(), IPrintReportTemplateService
{
    public int? GetPrintReportTemplateTypeId(string content, bool isHtm, bool isRep)
    {
        int? result = null;

        // Exactly one of isHtm and isRep must be true; when both or neither are set, the result
        // stays null.
        if (isHtm && !isRep)
        {
            result = GetPrintReportTemplateTypeIdFromHtml(content);
        }
        else if (isRep && !isHtm)
        {
            // Multiline mode makes ^ and $ match at each line, so the first line shaped like "type
            // = value" is used; the value may be several words separated by spaces or tabs, and
            // trailing whitespace is excluded, e.g. "  Type = Transfer Inner Summary  " yields
            // "transfer inner summary", which maps to 3.
            Regex regex = new Regex(@"^\s*type\s*=\s*(?<type>\S+([ \t]+\S+)*)\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            Match match = regex.Match(content);

            // With no type line the result stays null, but any unrecognised value falls to the
            // default case and becomes 1.
            if (match.Success)
            {
                switch (match.Groups["type"].Value.ToLower())
                {
                    case "null":
                    case "general":
                        result = 1;
                        break;

                    case "transfer inner":
                        result = 2;
                        break;

                    case "transfer inner summary":
                        result = 3;
                        break;

                    case "transfer outer":
                        result = 4;
                        break;

                    case "return inner":
                        result = 5;
                        break;

                    default:
                        result = 1;
                        break;
                }
            }
        }

        return result;
    }

	public int? GetPrintReportTemplateTypeIdFromHtml(string content)
	{
		// Match: @Model.PrintTemplateType = <identifier>
		var regex = new Regex(@"@Model\.PrintTemplateType\s*=\s*(?<type>\w+)");
		var match = regex.Match(content);

		if (match.Success)
		{
			// \w+ stops at the first non-word character, so "@Model.PrintTemplateType =
			// TransferOuter;" captures "TransferOuter" and lowercases it to 4; the asset label
			// type 6 is recognised only in this HTML form.
			return match.Groups["type"].Value.ToLower() switch
			{
				"null" => 1,
				"general" => 1,
				"transferinnerdifferential" => 2,
				"transferinnersummary" => 3,
				"transferouter" => 4,
				"returninner" => 5,
				"assetlabel" => 6,
				_ => 1,
			};
		}

		return null;
	}

    public async Task<string?> GetFileContent(MemoryStream stream)
    {
        // Rewinds to the start so content just written into the stream is read in full; disposing
        // the reader also disposes the stream.
        stream.Position = 0;

        using StreamReader reader = new(stream);

        return await reader.ReadToEndAsync();
    }

    /// <summary>
    /// Matches an img tag whose alt or id attribute is exactly [$AssetCode$] in single or double
    /// quotes, ignoring case.
    /// </summary>
    public static readonly Regex AssetLabelTag = new Regex(
        @"<img\s+[^>]*?(alt|id)=[""']\[\$AssetCode\$\][""'][^>]*>",
        RegexOptions.IgnoreCase | RegexOptions.Compiled
	);

	public bool IsAssetLabelValid(string content)
	{
		return AssetLabelTag.IsMatch(content);
	}
}
