/*
 * Parses an HTML print template into a tree of segments and fills its placeholders with data. The
 * constructor decodes the bytes, strips template type directives, and lets ParseRow and ParseTable
 * call each other, so tables hold rows, rows hold nested tables, and the text between them becomes
 * leaf segments. FindObjectRows marks repeating rows and hides their tables. FillData fills the
 * rest from model data and each object row once per object, and AppendTo writes the tree back out.
 * All segments share one string and address it by inclusive index ranges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Unicode;
using System.Web;

namespace Mimerex.API.AM.Model.Print
{

    public class HtmlTemplate
    {
        internal enum SegmentType
        {
            None,
            Table,
            Row
        }

        /// <summary>
        /// Finds an encoding attribute only in an XML declaration at the very start; Singleline
        /// lets the gap before it cross line breaks.
        /// </summary>
        static readonly Regex XmlStartRegex = new Regex(@"^<\?xml\s.*encoding=""(?<encoding>[^""]+)""", RegexOptions.Singleline);
        static readonly Regex MetaRegex = new Regex(@"<meta.+charset=[""']{0,1}(?<encoding>[^""'\s/>;]+)[""']{0,1}.*>", RegexOptions.IgnoreCase);
        static readonly Regex WhiteSpaceRegex = new Regex(@"\s+");

        private readonly Regex TypeRegex = new Regex(@"@Model\.PrintTemplateType\s*=\s*(\w+)");
        private readonly string Html;

        internal readonly Segment RootSegment;
        internal const string PropertyPrefix = "p";

        /// <summary>
        /// The root segment spans the whole text and is parsed as a row, so each top-level table
        /// becomes its child; it ends at the text length unless a closing tr tag appears outside
        /// any table.
        /// </summary>
        public HtmlTemplate(byte[] data)
        {
            var encodedHtml = GetEncodedHtml(data);
            Html = TypeRegex.Replace(encodedHtml, String.Empty);
            RootSegment = new Segment(Html);
            ParseRow(RootSegment);
        }

        /// <summary>
        /// False for null data and for data shorter than the preamble, since the byte comparison
        /// then fails.
        /// </summary>
        static bool IsUtf8WithBOM(byte[] data)
        {
            if (data == null) return false;
            var preamble = Encoding.UTF8.GetPreamble();
            return preamble.SequenceEqual(data.Take(preamble.Length));
        }

        /// <summary>
        /// A UTF-8 byte order mark wins. Otherwise the bytes are read with Encoding.Default only to
        /// find a declared encoding; if the XML declaration or a meta tag names one, the raw bytes
        /// are decoded again with it. An unknown name makes Encoding.GetEncoding throw.
        /// </summary>
        static string GetEncodedHtml(byte[] data)
        {
            if (IsUtf8WithBOM(data))
            {
                return Encoding.UTF8.GetString(data);
            }

            var template = Encoding.Default.GetString(data);
            var match = XmlStartRegex.Match(template);
            if (!match.Success) match = MetaRegex.Match(template);
            return match.Success 
                ? Encoding.GetEncoding(match.Groups["encoding"].Value).GetString(data)
                : template;
        }

        /// <summary>
        /// Splits a table segment starting at its "&lt;table" tag into rows and the text between
        /// them, and sets EndIndex to the '&gt;' of its "&lt;/table". The end is searched again
        /// after each row, so that a table nested in that row is not taken for this table's end.
        /// For "&lt;table&gt;&lt;tr&gt;..&lt;/tr&gt;&lt;/table&gt;" the children are
        /// "&lt;table&gt;", the row, and "&lt;/table&gt;".
        /// </summary>
        void ParseTable(Segment parent)
        {
            int startIndex = parent.StartIndex;
            int lastIndex = parent.StartIndex;
            int endIndex = SearchTag("table", startIndex, true);

            do
            {
                startIndex = SearchTag("tr", startIndex);
                if (startIndex < endIndex)
                {
                    if (startIndex > lastIndex)
                    {
                        // The Segment constructor adds itself to the parent, so this unassigned
                        // object is kept; it ends just before the row's tag.
                        new Segment(parent) { StartIndex = lastIndex, EndIndex = startIndex - 1 };
                    }
                    var child = new Segment(parent) { StartIndex = startIndex, Type = SegmentType.Row };
                    ParseRow(child);
                    lastIndex = child.EndIndex + 1;
                    startIndex = lastIndex;
                    endIndex = SearchTag("table", startIndex, true);
                }
            }
            while (startIndex < endIndex);

            if (endIndex > lastIndex)
            {
               new Segment(parent) { StartIndex = lastIndex, EndIndex = endIndex };
            }
            parent.EndIndex = endIndex;
        }

        /// <summary>
        /// Mirror of ParseTable for a row: nested tables become Table children with the row text
        /// around them as leaves, and EndIndex becomes the '&gt;' of the row's "&lt;/tr". A row
        /// without tables gets a single leaf covering all of it.
        /// </summary>
        void ParseRow(Segment parent)
        {
            int lastIndex = parent.StartIndex;
            int startIndex = parent.StartIndex;
            int endIndex = SearchTag("tr", startIndex, true);

            do
            {
                startIndex = SearchTag("table", startIndex);
                if (startIndex < endIndex)
                {
                    if (startIndex > lastIndex)
                    {
                        new Segment(parent) { StartIndex = lastIndex, EndIndex = startIndex - 1 };
                    }
                    var child = new Segment(parent){ StartIndex = startIndex, Type = SegmentType.Table };
                    ParseTable(child);
                    lastIndex = child.EndIndex + 1;
                    startIndex = lastIndex;
                    endIndex = SearchTag("tr", startIndex, true);
                }
            }
            while (startIndex < endIndex);

            if (endIndex > lastIndex)
            {
                new Segment(parent) { StartIndex = lastIndex, EndIndex = endIndex };
            }
            parent.EndIndex = endIndex;
        }

        /// <summary>
        /// Returns the index of "&lt;tag", or for an end tag the index of the '&gt;' after
        /// "&lt;/tag", ignoring case; a miss or a start past the end gives Html.Length, which the
        /// parsers treat as the end of text.
        /// </summary>
        int SearchTag(string tag, int startIndex, bool endTag = false)
        {
            if (startIndex >= Html.Length) 
                return Html.Length;

            int index = Html.IndexOf(endTag ? "</" + tag : "<" + tag, startIndex, StringComparison.OrdinalIgnoreCase);
            if (endTag && (index >= 0)) index = Html.IndexOf(">", index + 1);
            return (index >= 0) ? index : Html.Length;
        }


        /// <summary>
        /// Trims and collapses each whitespace run into one space, so "  Serial   no " becomes
        /// "Serial no"; null and empty pass through.
        /// </summary>
        private static string TrimAttribute(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            else
	        { 
                return WhiteSpaceRegex.Replace(s.Trim()," ");
            }  
        }


        internal string GetHtml()
        {
            return Html;
        }

        /// <summary>
        /// A Table, a Row, or with type None a leaf of plain text, covering StartIndex to EndIndex
        /// inclusive in the shared Html.
        /// </summary>
        internal class Segment
        {
            private string Html;
            private StringBuilder Result;

            public List<Segment> Segments { get; } = new List<Segment>();
           
            public Segment(string html)
            {
                Html = html;
            }

            public Segment(Segment parent)
            {
                Parent = parent;
                Html = parent.Html;
                parent.Segments.Add(this);
            }

            public Segment Parent { get; private set; }

            public string Text { get { return GetRange(Html, StartIndex, EndIndex); } }

            public SegmentType Type { get; set; }

            public int StartIndex { get; set; }

            public int EndIndex { get; set; }

            /// <summary>
            /// Set by FindObjectRows on a table that holds object rows, and cleared by FillData
            /// once an object value lands in one of its rows.
            /// </summary>
            public bool Hide { get; private set; } // tabela ne bo izpisana

            public bool IsObjectRow { get; private set; }

            /// <summary>
            /// A segment with a Result writes only that and ignores its children; an unfilled leaf
            /// writes its original text.
            /// </summary>
            public void AppendTo(StringBuilder builder)
            {
                if (Hide) 
                {
                    builder.Append("<div>-</div>");
                    return;
                }

                if (Result != null)
                {
                    builder.Append(Result);
                    return;
                }

                if (Segments.Count > 0)
                {
                    foreach (var child in Segments)
                    {
                        child.AppendTo(builder);
                    }
                }
                else
                {
                    builder.Append(Text);
                }
            }

           
            /// <summary>
            /// Without object values this is the model pass: object rows are skipped, and a segment
            /// with object rows below it passes down to its children, so only the text around them
            /// is filled. With object values the whole text is filled and appended to Result, so
            /// calling it on an object row once per object writes one copy per object.
            /// FindObjectRows must run first, because only it sets IsObjectRow.
            /// </summary>
            public void FillData(Regex regex, Dictionary<string, string> modelData, IDictionary<string, object> objectValues = null)
            {
                if (objectValues == null)
                {
                    if (IsObjectRow) return;
                    if (HasObjectRows())
                    {
                        foreach (var child in Segments)
                        {
                            child.FillData(regex, modelData);
                        }

                        return;
                    }
                }
            
                string replacedText;
                if (ReplaceVariables(Text, regex, modelData, objectValues, true, out replacedText, out var wasObjectValueReplaced))
                {
                    if (wasObjectValueReplaced && (Parent != null))
                    {
                        // Ker se je izvedla sprememba prikaže tabelo
                        Parent.Hide = false;
                    }
                       
                    Result = Result ?? new StringBuilder();
                    Result.Append(replacedText);
                }
              
            }

            /// <summary>
            /// A row counts as an object row when one of its leaves, or its own text if it has no
            /// children, matches the pattern. The row is then added to rows, its parent table is
            /// hidden, and the search does not go inside it. A row whose matches lie only in a
            /// nested table is not marked, and the search goes on into that table's rows.
            /// </summary>
            public void FindObjectRows(List<Segment> rows, Regex regex)
            {
                if (Type == SegmentType.Row)
                {
                    bool all = false;
                    foreach (var child in Segments)
                    {
                        if ((child.Type == SegmentType.None) && regex.IsMatch(child.Text))
                        {
                            all = true;
                            break;
                        }
                    }
                    if (!all && Segments.Count == 0 && regex.IsMatch(Text))
                    {
                        // ko nima Segmentov, ker ni child tage. Tukaj pridejo vrstice, ki se ponavljajo in nimajo
                        // tabel znotraj sebe.
                        all = true;
                    }

                    if (all)
                    {
                        IsObjectRow = true;
                        rows.Add(this);
                        if (Parent != null)
                        {
                            Parent.Hide = true; // Parent table is invisible now (with hide option)
                        }
                        return;
                    }
                }

                foreach (var child in Segments)
                {
                    child.FindObjectRows(rows, regex);
                }
            }

            /// <summary>
            /// Both bounds are inclusive and end is clamped to the last character: for "abcdef",
            /// start 2 and end 10 give "cdef". A start past the text or an end not after start
            /// gives an empty string.
            /// </summary>
            public static string GetRange(string text, int start, int end)
            {
                if (start >= text.Length || end <= start) return string.Empty;
                return text.Substring(start, Math.Min(end, text.Length - 1) - start + 1);
            }

            private bool HasObjectRows()
            {
                if (!IsObjectRow)
                {
                    return Segments.Any(s => s.HasObjectRows());
                }
                return true;
            }
        }

        /// <summary>
        /// Replaces each match of rx, which must supply the groups object, property and attribute.
        /// For object "Model" the value comes from modelData by property, or with an attribute by
        /// property + "[p" + decoded attribute + "]": "Prop" with "A&amp;amp;B" looks up
        /// "Prop[pA&amp;B]". Other objects read objectValues by property or by "p" + the trimmed
        /// attribute, taking only strings, and become empty without objectValues. Returns whether
        /// anything matched.
        /// </summary>
        public static bool ReplaceVariables(string templateText, Regex rx, Dictionary<string, string> modelData,
        IDictionary<string, object> objectValues,
        bool encodeHtml, out string replacedText, out bool wasObjectValueReplaced)
        {
            bool wasSomethingReplaced = false;
            bool wasObjValReplaced = false;
            replacedText = rx.Replace(templateText, match =>
            {
                wasSomethingReplaced = true;
                var result = string.Empty;
                var objectKey = match.Groups["object"].Value;
                var noEncode = false;
                if (objectKey == "Model")
                {
                    var key = match.Groups["property"];
                    var attr = match.Groups["attribute"];
                    if (attr.Success)
                    {
                        var attrVal = HttpUtility.HtmlDecode(attr.Value);
                        var finalKey = key.Value + "[" + PropertyPrefix + attrVal + "]";
                        modelData.TryGetValue(finalKey, out result);
                    }
                    else
                    {
                        if (key.Success)
                        {
                            if (key.Value == "Originator.Signature" || key.Value == "Receiver.Signature")
                            {
                                return match.Value; //Signature je fotografija in je v bazi binary. Zato ga ne translatiram.
                            }
                            modelData.TryGetValue(key.Value, out result);
                            noEncode = key.Value == "CompanyLogo";
                        }
                    }
                }
                else if (objectValues != null)
                {
                    var key = match.Groups["property"];
                    var attr = match.Groups["attribute"];
                    if (key.Success)
                    {
                        // Set as soon as the group matches, even when the key is missing, so the
                        // parent table is still shown.
                        wasObjValReplaced = true;
                        if(objectValues.TryGetValue(key.Value,out var obj)){
                            result = obj as string ?? string.Empty;
                        }
                       
                    }
                    else if (attr.Success)
                    {
                        wasObjValReplaced = true;
                        if (objectValues.TryGetValue(PropertyPrefix + TrimAttribute(attr.Value), out var obj))
                        {
                            result = obj as string ?? string.Empty;
                        }
                       
                    }
                }
                if (noEncode || !encodeHtml)
                {
                    return result;
                }
                else {
                    return HttpUtility.HtmlEncode(result);
                }
            });
            wasObjectValueReplaced = wasObjValReplaced;
            return wasSomethingReplaced;
        }
    }
}
