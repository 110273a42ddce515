/*
 * Describes a document for XML export, including its binary content, and handles the [$cid:N$]
 * references that point from HTML text to document ids. GetDocumentsIdsFromText collects those
 * ids, and ReplaceCidsInHtml rewrites each from the exported iDocumentId to the NewDocumentId of
 * the matching document.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class DocumentXmlModel
    {
        [XmlIgnore]
        public int NewDocumentId { get; set; }

        [XmlAttribute]
        public int iDocumentId { get; set; }
        public string sDocument { get; set; }
        public string sDocumentContentType { get; set; }
        public byte[] oDocument { get; set; }
        public string Url { get; set; }
        public bool EmbededImage { get; set; }

        /// <summary>
        /// Ids come back in text order with duplicates kept; digits too large for int make
        /// int.Parse throw, and null text makes Matches throw.
        /// </summary>
        public static IEnumerable<int> GetDocumentsIdsFromText(string text)
        {
            List<int> docs = new List<int>();

            var cidRegex = new Regex(@"\[\$cid:(\d+)\$\]");
            var matches = cidRegex.Matches(text);
            foreach (Match match in matches)
            {
                docs.Add(int.Parse(match.Groups[1].Value));
            }

            return docs;
        }

        public static string ReplaceCidsInHtml(string text, DocumentXmlModel[] documents)
        {
            if (string.IsNullOrEmpty(text) || documents == null || documents.Length == 0)
            {
                return text;
            }

            var cidRegex = new Regex(@"\[\$cid:[0-9]+\$\]");
            var matches = cidRegex.Matches(text);

            foreach (Match match in matches.Cast<Match>().Reverse())
            {
                var oldId = int.Parse(Regex.Match(match.Value, @"\d+").Value);
                // A reference with no matching document, or whose document has NewDocumentId 0, is
                // left as it is; [$cid:5$] becomes [$cid:42$] only when document 5 has
                // NewDocumentId 42.
                var newId = documents.Where(x => x.iDocumentId == oldId).FirstOrDefault()?.NewDocumentId ?? 0;

                if (newId > 0)
                {
                    // Changes only this occurrence; matches are visited from the end so earlier indexes stay valid.
                    text = text.Remove(match.Index, match.Length).Insert(match.Index, $"[$cid:{newId}$]");
                }
            }

            return text;
        }
    }
}
