/*
 * Finds a print report template's type id from its text. HTML templates declare it in a
 * `@Model.PrintTemplateType = X` statement, and report templates declare it in a `type = ...`
 * line. Ids 1 to 5 mean the same types in both formats, and only HTML can give 6, the asset label.
 * The service also reads an uploaded stream into a string and checks whether the asset-label image
 * tag is present.
 */
using Mimerex.API.Common.Service.Implementation;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Service.Implementation
{
    public class PrintReportTemplateService : ServiceBase, IPrintReportTemplateService
    {
        public PrintReportTemplateService() { }

        /// <summary>
        /// This matches an img tag whose alt or id attribute is `[$AssetCode$]` in single or double
        /// quotes, in any letter case. For example, `&lt;img id="[$AssetCode$]" src="a.png"&gt;`
        /// matches.
        /// </summary>
        public static readonly Regex AssetLabelTag = new Regex(
            @"<img\s+[^>]*?(alt|id)=[""']\[\$AssetCode\$\][""'][^>]*>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public int? GetPrintReportTemplateTypeId(string content, bool isHtm, bool isRep)
        {
            int? id = null;
            // A type is found only when exactly one format flag is set; if both or neither is set,
            // the result is null.
            if (isHtm && !isRep)
            {
                id = GetPrintReportTemplateTypeIdFromHtml(content);
            }
            else if (isRep && !isHtm)
            {
                // Multiline makes ^ and $ match per line, so only the first `type =` line counts.
                // For example, `  Type = Transfer Inner ` captures "Transfer Inner", which becomes
                // id 2.
                Regex regex = new Regex(@"^\s*type\s*=\s*(?<type>\S+([ \t]+\S+)*)\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                Match match = regex.Match(content);
                // Content with no type line returns null, while an unrecognised type value falls
                // back to 1.
                if (match.Success)
                {
                    switch (match.Groups["type"].Value.ToLower())
                    {
                        case "null":
                        case "general":
                            id = 1;
                            break;
                        case "transfer inner":
                            id = 2;
                            break;
                        case "transfer inner summary":
                            id = 3;
                            break;
                        case "transfer outer":
                            id = 4;
                            break;
                        case "return inner":
                            id = 5;
                            break;
                        default:
                            id = 1; //general
                            break;
                    }
                }
            }
            return id;
        }

        public int? GetPrintReportTemplateTypeIdFromHtml(string content)
        {
            // The value must be one word, and the `@Model.PrintTemplateType` prefix is
            // case-sensitive. For example, `@Model.PrintTemplateType = AssetLabel` gives 6.
            Regex regex = new Regex(@"@Model\.PrintTemplateType\s*=\s*(?<type>\w+)");
            var match = regex.Match(content);
            if (match.Success)
            {
                int typeId;
                switch (match.Groups["type"].Value.ToLower())
                {
                    case "null":
                    case "general":
                        typeId = 1;
                        break;
                    case "transferinnerdifferential":
                        typeId = 2;
                        break;
                    case "transferinnersummary":
                        typeId = 3;
                        break;
                    case "transferouter":
                        typeId = 4;
                        break;
                    case "returninner":
                        typeId = 5;
                        break;
                    case "assetlabel":
                        typeId = 6;
                        break;
                    default:
                        typeId = 1; //general
                        break;
                }
                return typeId;
            }
            return null;
        }

        public async Task<string> GetFileContent(MemoryStream stream)
        {
            // The stream is rewound so that content already written to it is read from the start.
            // Disposing the StreamReader also closes the stream.
            stream.Position = 0;
            using(StreamReader sr = new StreamReader(stream))
            {
                return await sr.ReadToEndAsync();
            }
        }

        /// <summary>
        /// Only checks whether the tag is present anywhere in the content, not how many times it
        /// appears.
        /// </summary>
        public bool IsAssetLabelValid(string content)
        {
            return AssetLabelTag.IsMatch(content);
        }
    }
}
