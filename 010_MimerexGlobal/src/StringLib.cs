/*
 * Static helpers that turn HTML into plain text and plain text into HTML, clean up mail HTML whose
 * styles carry mso- properties, escape values for SQL text and mailto URIs, format exceptions and
 * objects for diagnostics, truncate text, and judge whether a query string is worth sending to
 * semantic search. Most members stand alone. PlainTextToHtml calls HtmlEncode2, which hands its
 * output to CreateActiveLinks, and that in turn uses EndingQuote and RepairLink.
 * LikeFilterWoDiacritics escapes through EscapeLikeValue, both SetLinksTarget overloads and
 * SecureTargetBlankLinks share SecureTargetBlankLink, and NormalizeLineEndings delegates to
 * ReplaceLineEndings. The HTML-parsing members load markup into an HtmlAgilityPack document,
 * change nodes in place and return the re-serialized OuterHtml. The only shared state is the
 * static readonly compiled regexes read by IsBadForSemanticSearch, so no call order is required.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using System.Reflection;
using System.Web;

namespace Mimerex.Global
{
    public static class StringLib
    {
        /// <summary>
        /// Null and empty strings both map to DBNull.Value and any other string comes back
        /// unchanged, which gives the same result as EmptyStringToDBNull.
        /// </summary>
        public static object StringOrNull(string src)
        {
            if (string.IsNullOrEmpty(src))
            {
                return DBNull.Value;
            }
            return src;
        }

        /// <summary>
        /// Cuts the text just before its nMaxLines-th line break when the text has that many
        /// breaks, and otherwise at nMaxChars. A truncated result ends in "..." and never exceeds
        /// nMaxChars characters in total. Null input throws ArgumentNullException.
        /// </summary>
        public static string Trunc(string sSrc, int nMaxChars, int nMaxLines)
        {
            if (sSrc == null)
                throw new ArgumentNullException();

            int nPos = -1;
            int i = 0;
            // Each pass searches for the next '\n' after the previous one. After the loop nPos
            // holds the index of the nMaxLines-th newline, or -1 when there are fewer breaks or
            // nMaxLines is 0. Example: for "a\nb\nc" with nMaxLines 2 the passes find 1 and then
            // 3, so nPos is 3.
            for (i = 0; i < nMaxLines; i++)
            {
                nPos = sSrc.IndexOf('\n', nPos + 1);
                if (nPos < 0)
                    break;
            }
            // There is no qualifying line break, so the plain character limit applies. Example:
            // "abcdefgh" with nMaxChars 6 gives "abc" plus "...", which is 6 characters. Text that
            // is not longer than nMaxChars is returned as is, with no ellipsis.
            if (nPos == -1)
            {
                if (sSrc.Length > nMaxChars)
                    return sSrc.Substring(0, nMaxChars - 3) + "...";
                else
                    return sSrc;
            }
            else
            {
                // Steps back over the '\r' of a "\r\n" pair so that it is not left before the
                // ellipsis. Continuing the "a\nb\nc" example, the result is "a\nb...". Text that
                // has enough breaks always gets "...", because more content follows the cut.
                if (nPos > 0 && sSrc[nPos - 1] == '\r')
                    nPos--;
                // The kept lines can still be too long, so they are capped to leave room for the
                // three dots and the total stays at nMaxChars.
                if (nPos + 3 > nMaxChars)
                    nPos = nMaxChars - 3;
                return sSrc.Substring(0, nPos) + "...";
            }
        }

        /// <summary>
        /// Character-only truncation. Passing zero lines skips the search loop, so nPos stays -1.
        /// </summary>
        public static string Trunc(this string sSrc, int nMaxChars)
        {
            return Trunc(sSrc, nMaxChars, 0);
        }

        /// <summary>
        /// Joins the items with ", " using each item's default formatting. A null item formats as
        /// empty text, and an empty sequence gives "".
        /// </summary>
        public static string ArrayToString(IEnumerable e)
        {
            var sb = new StringBuilder();
            foreach (object obj in e)
            {
                sb.AppendFormat(sb.Length == 0 ? "{0}" : ", {0}", obj);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Converts HTML to plain text through a fixed series of string and regex rewrites.
        /// Block-level tags become '\r' line markers, all other tags are deleted, entities are
        /// decoded and whitespace is normalized. Only at the very end is each '\r' expanded to
        /// "\r\n". Null or whitespace input gives ""; any exception gives back the source
        /// unchanged.
        /// </summary>
        public static string StripHtml(string source, string originalMessageText = "----Original message----")
        {
            try
            {
                if (string.IsNullOrWhiteSpace(source))
                    return string.Empty;

                string result = source;
                // Content in <pre> keeps its own line breaks and tabs, which the whitespace
                // collapsing below would otherwise erase. They are therefore rewritten as <br> and
                // non-breaking spaces through the HTML parser first.
                if (result.Contains("<pre"))
                {
                    var doc = new HtmlDocument
                    {
                        OptionFixNestedTags = true
                    };
                    doc.LoadHtml(result);
                    foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//pre"))
                    {
                        node.InnerHtml = node.InnerHtml.ReplaceLineEndings("<br>");
                        node.InnerHtml = node.InnerHtml.Replace("\t", "&nbsp");
                    }
                    // Re-serializing the parsed document replaces the whole input, not just the
                    // <pre> parts.
                    result = doc.DocumentNode.OuterHtml;
                }

                // Raw '\r' characters are removed at this point so that every '\r' seen later is a
                // line marker added by this method.
                result = result.Replace("\r", " ");//\r hide inside the tag for example <!--[if gte mso 9]>, so we remove them in advance
                result = result.Replace("</p></p><p><p", "</p><p");                            //detection a few following tags, bug in commonmark for c#
                result = result.Replace("<p><p", "<p");                            //detection a few following tags, bug in commonmark for c#
                result = result.Replace("<p></p>", "");                            //detection a few following tags, bug in commonmark for c#
                result = result.Replace("</p></p>", "");                            //detection a few following tags, bug in commonmark for c#
                result = result.Replace("</div></p>", "</p>");                            //detection a few following tags, bug in commonmark for c#
                result = result.Replace("</p></div>", "</p>");                            //detection a few following tags, bug in commonmark for c#
                result = result.Replace("<br></div>", "<br>");                            //detection a few following tags, bug in commonmark for c#
                result = result.Replace("</li></ul>", "<br>");                            //detection a few following tags, bug in commonmark for c#
                result = result.Replace("</li></ol>", "<br>");                            //detection a few following tags, bug in commonmark for c#
                // The <hr id="origmsg"> marker becomes a separator line carrying the caller's
                // label. With the default argument this yields "<br>----Original message----<br>",
                // which later ends up on a line of its own.
                result = result.Replace("<hr id=\"origmsg\">", "<br>" + originalMessageText + "<br>");

                // Only the opening tag of the sign div is dropped. Its content stays, and its
                // closing </div> goes later along with the other leftover tags.
                result = Regex.Replace(result, "<( )*div class=\"sign\"([^>])*>", string.Empty, RegexOptions.IgnoreCase);//<div class="sign"
                // Source newlines and tabs carry no meaning in HTML, so they turn into spaces or
                // vanish, and runs of spaces collapse to one. From here on, line structure comes
                // only from tags.
                result = result.Replace("\n", " ");
                result = result.Replace("\t", string.Empty);
                result = Regex.Replace(result, "( )+", " ");
                //Замена строк на пробелы
                result = Regex.Replace(result, "<( )*head([^>])*>", "<head>", RegexOptions.IgnoreCase);       // Были попадались странные теги вида "<  head"
                // Spaced variants such as "< / head >" are normalized so that the lazy match on
                // the next line can remove the whole head block with its content. That match spans
                // the original lines only because newlines were removed above, since '.' does not
                // match '\n'.
                result = Regex.Replace(result, "(<( )*(/)( )*head( )*>)", "</head>", RegexOptions.IgnoreCase);// Обрабатываю все варианты написаний
                result = Regex.Replace(result, "(<head>).*?(</head>)", string.Empty, RegexOptions.IgnoreCase);// Удаляем содержимое тега "head"
                result = Regex.Replace(result, "<( )*script([^>])*>", "<script>", RegexOptions.IgnoreCase);   // Обрабатываются скрипты
                result = Regex.Replace(result, "(<( )*(/)( )*script( )*>)", "</script>", RegexOptions.IgnoreCase);
                // The same normalize-then-remove pair is applied to script blocks, and each lazy
                // match ends at the first closing tag.
                result = Regex.Replace(result, "(<script>).*?(</script>)", string.Empty, RegexOptions.IgnoreCase);
                // Comments are removed lazily, so each one ends at the first "-->" after it.
                result = Regex.Replace(result, "(<!--).*?(-->)", string.Empty, RegexOptions.IgnoreCase); // Обрабатываем комментарии

                result = Regex.Replace(result, "<( )*style([^>])*>", "<style>", RegexOptions.IgnoreCase);   // Обработка тега стилей
                result = Regex.Replace(result, "(<( )*(/)( )*style( )*>)", "</style>", RegexOptions.IgnoreCase);
                // Unlike head and script, a style block is removed only when its content contains
                // no '>' character, because the content is matched with [^>].
                result = Regex.Replace(result, "(<style>)([^>])*?(</style>)", string.Empty, RegexOptions.IgnoreCase);
                // Удаляем содержимое тега "style"

                result = Regex.Replace(result, "<( )*td([^>])*>", "\t", RegexOptions.IgnoreCase);// Преобразование уникальных для HTML тегов (<br>, <td>, <p>)
                // Table cells become tabs, while divs and rows become line markers, so the text
                // keeps a rough trace of the layout.
                result = Regex.Replace(result, "<( )*div([^>])*>", "\r", RegexOptions.IgnoreCase);// в текстовый аналог
                result = Regex.Replace(result, "<( )*tr([^>])*>", "\r", RegexOptions.IgnoreCase);

                // Pairs of <o:p> tags that hold only whitespace are dropped. The two rewrites that
                // follow collapse "<br><p>" and "</p><p>" into a single line marker each, so that
                // a paragraph boundary does not produce two breaks.
                result = Regex.Replace(result, "<o:p([^>])*>(\\s)*</o:p([^>])*>", string.Empty, RegexOptions.IgnoreCase);
                // Проверка тега <o:p> </o:p>
                result = Regex.Replace(result, "<( )*br([^>])*>(\\s)*<( )*p([^>])*>", "\r", RegexOptions.IgnoreCase);
                // Проверка <br> <p>
                result = Regex.Replace(result, "</( )*p([^>])*>(\\s)*<( )*p([^>])*>", "\r", RegexOptions.IgnoreCase);
                // Проверка </p> <p>
                string pattern = "([^>](\\s)*)<( )*p([^>])*>";
                // Проверка текст к тегу <p>
                for (; Regex.Match(result, pattern).Success; )
                {
                    // Text directly followed by a <p> tag keeps its last character, and the tag is
                    // replaced by a line marker. The loop repeats because a replacement can create
                    // a new match. In "a<p><p>" the first pass yields "a\r<p>", and only then is
                    // the second tag preceded by a character other than '>'.
                    result = Regex.Replace(
                        result,
                        pattern,
                        match => match.Groups[1].Value + "\r",
                        RegexOptions.IgnoreCase
                    );
                }
                // The remaining closing paragraph tags, breaks and list items become line markers.
                // After this, every other tag is deleted outright.
                result = Regex.Replace(result, "</( )*p([^>])*>", "\r", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "<( )*br([^>])*>", "\r", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "<( )*li([^>])*>", "\r", RegexOptions.IgnoreCase);
                //Удаляем все теги
                result = Regex.Replace(result, "<[^>]*>", string.Empty, RegexOptions.IgnoreCase);
                //Замена символов
                result = Regex.Replace(result, "&nbsp;", " ", RegexOptions.IgnoreCase);
                // Selected named entities get ASCII replacements before the general decode; for
                // example, &bull; becomes " * " and &copy; becomes "(c)".
                result = Regex.Replace(result, "&bull;", " * ", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "&lsaquo;", "<", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "&rsaquo;", ">", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "&trade;", "(tm)", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "&frasl;", "/", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "<", "<", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, ">", ">", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "&copy;", "(c)", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "&reg;", "(r)", RegexOptions.IgnoreCase);
                // Удаляем все остальные HTML-сущности
                result = HttpUtility.HtmlDecode(result);
                // Anything that still looks like an entity after decoding, meaning two to six
                // characters between '&' and ';', is deleted.
                result = Regex.Replace(result, "&(.{2,6});", string.Empty, RegexOptions.IgnoreCase);
                // Приводим к корректному виду пробелы и переносы
                result = result.Replace("\n", "\r");
                // Spaces next to tabs and next to line markers are trimmed. Leading blank space is
                // removed, and a run of tabs after a line marker collapses to one tab. Any '\n'
                // produced by decoding was folded into '\r' just above, so all of these rules see
                // a single kind of marker.
                result = Regex.Replace(result, "( )+(\t)", "\t", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "(\t)( )+", "\t", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "[ \t]+(\r)", "\r", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "(\r)[ \t]+", "\r", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "^[ \t\r]+", string.Empty, RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "(\r)(\t)+", "\r\t", RegexOptions.IgnoreCase);
                // Markers are expanded only now, after the trimming rules that rely on a single
                // '\r' character.
                result = result.Replace("\r", "\r\n");
                return result;
            }
            catch
            {
                // Any exception anywhere in the pipeline returns the original input, markup
                // included.
                return source;
            }
        }

        /// <summary>
        /// Inserts htmlToAdd right after the first exact, case-sensitive "&lt;body&gt;". A body tag
        /// with attributes or different casing is not found, and then the original HTML is returned
        /// without the addition. Null arguments are treated as empty strings.
        /// </summary>
        public static string InsertAtStartToHtmlWithBody(this string htmlToAdd, string originalHtml)
        {
            if (htmlToAdd == null)
                htmlToAdd = "";
            if (originalHtml == null)
                originalHtml = "";

            var originalHtmlModified = originalHtml;
            int bodyStartindex = originalHtml.IndexOf("<body>");
            if (bodyStartindex > -1)
            {
                originalHtmlModified = originalHtmlModified.Insert(bodyStartindex + ("<body>".Length), htmlToAdd);
            }
            return originalHtmlModified;
        }

        /// <summary>
        /// Returns the text between the body start tag and "&lt;/body&gt;", matching
        /// case-insensitively. Example: "&lt;html&gt;&lt;BODY
        /// class=x&gt;Hi&lt;/body&gt;&lt;/html&gt;" gives "Hi". A missing "&lt;body" moves the
        /// start to 0 and a missing "&lt;/body&gt;" moves the end to the string length, so text
        /// with neither tag comes back whole. Null or empty input gives "".
        /// </summary>
        public static string ExtractBody(this string originalHtml)
        {
            if (string.IsNullOrEmpty(originalHtml))
                return string.Empty;

            string result = originalHtml;
            int bodyStartindex = originalHtml.IndexOf("<body", StringComparison.CurrentCultureIgnoreCase);
            int bodyStartContentIndex;
            if (bodyStartindex < 0)
                bodyStartContentIndex = bodyStartindex;
            else
                bodyStartContentIndex = originalHtml.IndexOf(">", bodyStartindex);

            int bodyEndIndex = originalHtml.IndexOf("</body>", StringComparison.CurrentCultureIgnoreCase);

            bodyStartContentIndex = bodyStartContentIndex < 0 ? 0 : bodyStartContentIndex + 1;
            bodyEndIndex = bodyEndIndex < 0 ? originalHtml.Length : bodyEndIndex;

            return result.Substring(bodyStartContentIndex, bodyEndIndex - bodyStartContentIndex);
        }


        /// <summary>
        /// Wraps LIKE wildcard and bracket characters in [...] so that they match literally, and
        /// doubles apostrophes for use inside a quoted literal. Example: "50%_o'k" becomes
        /// "50[%][_]o''k". Null gives null.
        /// </summary>
        public static string EscapeLikeValue(string value)
        {
            if (value == null)
                return null;

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '*' || c == '%' || c == '_' || c == '[' || c == ']')
                    sb.Append("[").Append(c).Append("]");
                else if (c == '\'')
                    sb.Append("''");
                else
                    sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Doubles ']' so that the name can sit inside [...] delimiters. The surrounding brackets
        /// are not added here. Example: "a]b" becomes "a]]b". Null or whitespace input throws
        /// ArgumentException.
        /// </summary>
        public static string EscapeSqlColumnName(string columnName)
        {
            if (string.IsNullOrWhiteSpace(columnName))
                throw new ArgumentException("Column name cannot be null or whitespace.", nameof(columnName));

            return columnName.Replace("]", "]]");
        }

        /// <summary>
        /// Writes one block per exception, walking from the outer exception down through each
        /// InnerException, with a blank line between blocks. Each block holds the type, then the
        /// message, source, stack trace, method and module where these are not null, then a "Data:"
        /// header with the entries. A null ex gives "".
        /// </summary>
        public static string ExplodeException(this Exception ex)
        {
            var builder = new StringBuilder();
            for (var exception = ex; exception != null; exception = exception.InnerException)
            {
                if (builder.Length > 0)
                {
                    builder.Append(Environment.NewLine);
                    builder.Append(Environment.NewLine);
                }
                builder.Append("Exception Type: ");
                builder.Append(exception.GetType().ToString());
                if (exception.Message != null)
                {
                    builder.Append(Environment.NewLine);
                    builder.Append("Message: ");
                    builder.Append(exception.Message);
                }
                if (exception.Source != null)
                {
                    builder.Append(Environment.NewLine);
                    builder.Append("Source: ");
                    builder.Append(exception.Source);
                }
                if (exception.StackTrace != null)
                {
                    builder.Append(Environment.NewLine);
                    builder.Append("Stack Trace: ");
                    builder.Append(exception.StackTrace);
                }
                if (exception.TargetSite != null)
                {
                    builder.Append(Environment.NewLine);
                    builder.Append("Method Name: ");
                    builder.Append(exception.TargetSite.Name);
                    if (exception.TargetSite.Module != null)
                    {
                        builder.Append(Environment.NewLine);
                        builder.Append("Module Name: ");
                        builder.Append(exception.TargetSite.Module.Name);
                    }
                }
                builder.AppendFormat("{0}Data:", Environment.NewLine);
                // Each Data entry is formatted inside its own try. An entry that fails to format,
                // such as one whose value is null so that ToString throws, is skipped, and the
                // rest are still written.
                foreach (DictionaryEntry dictionaryEntry in exception.Data)
                {
                    try
                    {
                        builder.AppendFormat("{0}'{1}' = '{2}'", Environment.NewLine, dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
                    }
                    catch
                    { }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Lists the type name and then one line per public field returned by Type.GetFields().
        /// Each line holds the field name plus ':' padded to 30 columns, followed by the value;
        /// properties are not included. When reading a field throws, its message is written inside
        /// &lt;&lt; &gt;&gt; instead of the value. A null obj throws.
        /// </summary>
        public static string ExplodeObject(object obj)
        {
            Type t = obj.GetType();
            StringBuilder builder = new StringBuilder();
            builder.Append(t.Name);

            foreach (FieldInfo fieldInfo in t.GetFields())
            {
                // The type name is already in the builder, so this is always true and every field
                // starts on a new line.
                if (builder.Length > 0)
                    builder.Append(Environment.NewLine);
                try
                {
                    builder.Append(string.Format("{0,-30}", fieldInfo.Name + ":"));
                    builder.Append(string.Format("{0}", fieldInfo.GetValue(obj)));
                }
                catch (Exception e)
                {
                    builder.Append("Exception: <<");
                    builder.Append(e.Message);
                    builder.Append(">>");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Null and "" map to DBNull.Value. Any other string, including whitespace, is returned as
        /// is.
        /// </summary>
        public static object EmptyStringToDBNull(string s)
        {
            if (s == null)
                return DBNull.Value;
            if (s.Length > 0)
                return s;
            return DBNull.Value;
        }

        /// <summary>
        /// This is the reverse mapping: null or DBNull gives "", and anything else gives its
        /// ToString().
        /// </summary>
        public static string DBNullToEmptyString(object DBObject)
        {
            if (DBObject == null)
                return "";
            if (Convert.IsDBNull(DBObject))
                return "";
            return DBObject.ToString();
        }

        /// <summary>
        /// Rewrites every &amp;quot; that sits inside a tag, between '&lt;' and '&gt;', to the
        /// marker &amp;_quot;. A &amp;quot; in text between tags is left untouched.
        /// HtmlDecodeEscapedQuotes performs the reverse.
        /// </summary>
        public static string HtmlEncodeEscapedQuotes(string src)
        {
            string result = src;
            string pattern = "<(([^>]*)(&quot;)([^>]*))>";
            // Проверка HTML  значений аттрибутов
            for (; Regex.Match(result, pattern).Success; )
            {
                // Because [^>]* is greedy, each pass rewrites only the last &quot; in each tag, so
                // the loop runs until none remain. A tag with two occurrences needs two passes.
                result = Regex.Replace(
                    result,
                    pattern,
                    match => $"<{match.Groups[2].Value}&_quot;{match.Groups[4].Value}>",
                    RegexOptions.IgnoreCase
                );
            }
            return result;
        }

        public static string HtmlDecodeEscapedQuotes(string src)
        {
            string result = src;
            string pattern = "<(([^>]*)(&_quot;)([^>]*))>";
            // Проверка HTML  значений аттрибутов
            for (; Regex.Match(result, pattern).Success; )
            {
                // This applies the same one-per-tag-per-pass loop in reverse, turning &_quot; back
                // into &quot;.
                result = Regex.Replace(
                    result,
                    pattern,
                    match => $"<{match.Groups[2].Value}&quot;{match.Groups[4].Value}>",
                    RegexOptions.IgnoreCase
                );
            }
            return result;
        }

        /// <summary>
        /// &amp;nbsp; is turned into a plain space before encoding, because HtmlEncode would
        /// otherwise make it visible as "&amp;amp;nbsp;". The encoded text, with links activated,
        /// is wrapped in a minimal html/body shell.
        /// </summary>
        public static string PlainTextToHtml(string plainText)
        {
            plainText = plainText.Replace("&nbsp;", " ");
            string web_page = StringLib.HtmlEncode2(plainText);
            return "<html><body>" + web_page + "</body></html>";
        }

        /// <summary>
        /// HTML-encodes plain text, turns line breaks, tabs and double spaces into markup that
        /// renders the same way, and by default wraps recognised links and paths in anchors. Null
        /// or empty input is returned as is.
        /// </summary>
        public static string HtmlEncode2(this string Src, bool activateLinks = true)
        {
            if (string.IsNullOrEmpty(Src))
                return Src;

            string result = HttpUtility.HtmlEncode(Src);
            // A break followed by a space keeps that space as &nbsp;, because a leading space
            // after <br /> would collapse when rendered. The "\r\n" forms are replaced before a
            // lone "\r" or "\n", so a Windows line ending gives one break rather than two.
            result = result.Replace("\r\n ", "<br />&nbsp;");
            result = result.Replace("\r ", "<br />&nbsp;");
            result = result.Replace("\n ", "<br />&nbsp;");
            result = result.Replace("\r\n", "<br />");
            result = result.Replace("\r", "<br />");
            result = result.Replace("\n", "<br />");
            // A tab becomes three em spaces plus one &nbsp;. Each pair of spaces becomes a normal
            // space plus &nbsp;, so runs keep their width. Example: four spaces become
            // "&#32;&nbsp;&#32;&nbsp;".
            result = result.Replace("\t", "&emsp;&emsp;&emsp;&nbsp;");
            result = result.Replace("  ", "&#32;&nbsp;");
            if (activateLinks)
            {
                string physicalPathPattern =
                    @"(?:"
                    + @"(?:(?:(?:\\\\[a-z0-9_])"
                    + @"|(?:mailto:)"
                    + @"|(?:(?:(?:news)|(?:https?)|(?:ftp)|(?:file)):(?:(?://)|(?:\\\\)))"
                    + @"|(?:[a-z]:[\\/])))"
                    + @"(?:[^\t <>,]"                                    // First char cannot be a space or some other special chars.
                    + @"(?!(?:&lt;))(?!(?:&gt;))(?!(?:&nbsp;))"                 // We got to  make sure that we don't include the html entities in the link
                    + @"(?!(?:&amp;nbsp;))(?!(?:&amp;lt;))(?!(?:&amp;gt;))(?!(?:&amp;quot;))"   // These come from the encoding of the src already
                    + @"(?!(?:&quot;|\u201E|\u201C|\u0022|\u201D)))+"    // The double slashes are for network paths
                    + @"[^\t .<>,:;""\(\)])"
                    ;
                result = StringLib.CreateActiveLinks(result, physicalPathPattern);
            }
            return result;
        }

        /// <summary>
        /// Copies the text between matches verbatim and wraps each match in an anchor with tabindex
        /// 1. The href comes from RepairLink, and the visible text is the link as found.
        /// </summary>
        private static string CreateActiveLinks(string src, string pattern)
        {
            string result = "";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            // This is a temporary swap. At the end every " http" becomes "&nbsp;http", including
            // cases that had a plain space in the input.
            src = src.Replace("&nbsp;http", " http");

            Match match = regex.Match(src);
            int scanOffset = 0;
            for (; match.Success; match = match.NextMatch())
            {
                // The pattern has only non-capturing groups, so Groups holds just the whole match.
                // The offset check skips a match that starts inside text already consumed by an
                // extended quoted link.
                foreach (Group group in match.Groups)
                {
                    if (group.Index - scanOffset >= 0)
                    {
                        result += src.Substring(scanOffset, group.Index - scanOffset);
                        scanOffset = group.Index + group.Length;
                        string link = "";
                        string realLinkString = "";
                        string endingQuote;
                        // When the output so far ends in an opening quote, the link is extended to
                        // the matching closing quote, so quoted paths with spaces stay whole. It
                        // falls back to the plain match when no closing quote follows or a <br />
                        // lies before it. Example: in &quot;C:\My Docs\a.txt&quot; the regex
                        // matches "C:\My", and the link is extended to "C:\My Docs\a.txt".
                        if ((endingQuote = EndingQuote(result)) != string.Empty)
                        {
                            int indexOfEndQuote = src.IndexOf(endingQuote, group.Index);
                            if (indexOfEndQuote == -1 || src.IndexOf("<br />", group.Index, indexOfEndQuote - group.Index) != -1)
                                link = group.Value;
                            else
                            {
                                link = src.Substring(group.Index, indexOfEndQuote - group.Index);
                                // Moving the offset past the extended link makes later matches
                                // inside it fail the check above.
                                scanOffset = group.Index + link.Length;
                            }
                        }
                        else
                            link = group.Value;
                        realLinkString = RepairLink(link);
                        string str2 = "<a tabindex=\"1\" href=\"" + realLinkString + "\">" + link + "</a>";
                        result += str2;
                    }
                }
            }
            // Appends the tail that follows the last link.
            result += src.Substring(scanOffset, src.Length - scanOffset);
            result = result.Replace(" http", "&nbsp;http");
            return result;
        }

        /// <summary>
        /// Maps an opening quote at the end of the text to the closing quote to search for. The
        /// encoded and plain double quotes pair with themselves, "„" pairs with "“", and "“" pairs
        /// with "”". An empty result means the text does not end in a quote.
        /// </summary>
        private static string EndingQuote(string text)
        {
            if (text.EndsWith("&quot;"))
                return "&quot;";
            if (text.EndsWith("\""))
                return "\"";
            if (text.EndsWith("„"))
                return "“";
            if (text.EndsWith("“"))
                return "”";
            return string.Empty;
        }

        private static string RepairLink(string link)
        {
            string s1 = link;
            if (link.StartsWith("http:") || link.StartsWith("https:") || (link.StartsWith("ftp:") || link.StartsWith("news:")))
                s1 = link.Replace('\\', '/');
            else if (!link.StartsWith("file:") && !link.StartsWith("mailto:"))
                s1 = "file:" + ((link.StartsWith("//") || link.StartsWith("\\\\")) ? "" : "//") + link;
            return s1;
        }

        public static string WebLinkWithSchema(string link)
        {
            if (string.IsNullOrEmpty(link) || link.Length < 8 || link.StartsWith("http"))
                return link;

            return "http://" + link;
        }

        public static string CombineUrl(params string[] paths)
        {
            return string.Join("/", paths.Select((p, index) =>
            {
                if (string.IsNullOrEmpty(p))
                    return string.Empty;
                if (index == 0)
                    return p.TrimEnd('/');
                if (index == paths.Length - 1)
                    return p.TrimStart('/');
                return p.Trim('/');
            }));
        }

        /// <summary>
        /// Percent-encodes the characters that have meaning in a mailto URI. '%' is encoded first
        /// so that the escapes added afterwards are not encoded again. Example: "a=b&amp;c" becomes
        /// "a%3Db%26c". Spaces are left unchanged.
        /// </summary>
        public static string MailtoEncode(string s)
        {
            return s.Replace("%", "%25")
                    .Replace("=", "%3D")
                    .Replace("?", "%3F")
                    .Replace("\"", "%22")
                    .Replace("&", "%26")
                    .Replace("<", "%3C")
                    .Replace(">", "%3E")
                    .Replace("[", "%5B")
                    .Replace("]", "%5D")
                    .Replace("#", "%23");
        }

        /// <summary>
        /// Runs two independent passes over the mail HTML, and each pass parses and re-serializes
        /// the document only when its trigger text is present. The first pass turns automatic
        /// paragraph margins into explicit 16px margins and drops them at the inner edges of lists
        /// and cells. The second pass adjusts the indentation of list items. Any exception returns
        /// src unchanged.
        /// </summary>
        public static string ConvertMSOMailToHTML(string src)
        {
            try
            {
                string result = src;

                //Process lists
                if (result.Contains("mso-margin-top-alt:auto") || result.Contains("mso-margin-bottom-alt:auto"))
                {
                    var doc = new HtmlDocument
                    {
                        OptionFixNestedTags = true
                    };
                    doc.LoadHtml(result);

                    //Process lists
                    HtmlNodeCollection listParagraphList = doc.DocumentNode.SelectNodes("//p[contains(@style, 'mso-list')]");

                    if (listParagraphList != null)
                    {
                        List<string> mso_listList = new List<string>();
                        // A list id is "l" plus digits followed by whitespace, so "mso-list:l0
                        // level1 lfo1" yields "l0". Keeping track of ids already seen means each
                        // list is processed once.
                        string pattern_list = @"\s*(l\d+)\s+"; // for MSO 2010

                        // list all lists
                        foreach (var node in listParagraphList)
                        {
                            Match match = Regex.Match(node.Attributes["style"].Value, pattern_list);

                            if (match.Success)
                            {
                                string mso_list = match.Groups[1].Value;

                                if (!mso_listList.Contains(mso_list))
                                   mso_listList.Add(match.Groups[1].Value);
                            }
                        }

                        // process every list
                        foreach (var mso_list in mso_listList)
                        {
                            //select every paragraph in specific list
                            HtmlNodeCollection specificlistParagraphList = doc.DocumentNode.SelectNodes("//p[contains(@style, ':" + mso_list + "')]");

                            // Paragraphs whose style contains ':' plus the id belong to that list,
                            // in document order.
                            if (specificlistParagraphList != null)
                            {
                                HtmlNode first = specificlistParagraphList.First();
                                HtmlNode last = specificlistParagraphList.Last();

                                foreach (var node in specificlistParagraphList)
                                {
                                    // Every paragraph except the first loses its top auto margin,
                                    // and every one except the last loses its bottom auto margin,
                                    // so spacing is kept only above and below the list. The
                                    // margins that remain become 16px. The removal has to come
                                    // before that rewrite, because the rewrite erases the auto
                                    // markers it looks for.
                                    if (node.Attributes["style"] != null)
                                    {
                                        // we will remove top margin in first paragraph and remove bottom margin in last paragraph of list
                                        // because some email clients append top margins to first and bottom margins to last list's paragraph :/
                                        if (!node.Equals(first))
                                        {
                                            node.Attributes["style"].Value = node.Attributes["style"].Value.Replace("mso-margin-top-alt:auto", "");
                                        }
                                        if (!node.Equals(last))
                                        {
                                            node.Attributes["style"].Value = node.Attributes["style"].Value.Replace("mso-margin-bottom-alt:auto", "");
                                        }

                                        node.Attributes["style"].Value = node.Attributes["style"].Value
                                        .Replace("mso-margin-top-alt:auto", "margin-top:16px")
                                        .Replace("mso-margin-bottom-alt:auto", "margin-bottom:16px");
                                    }
                                }
                            }

                        }
                    }

                    //Process other paragraphs
                    HtmlNodeCollection paragraphList = doc.DocumentNode.SelectNodes("//p[not(ancestor::table)]");
                    // Among the paragraphs outside tables, only the very first one loses its top
                    // auto margin, and only if it has a style. A first paragraph without a style
                    // clears the flag, so no later paragraph is treated as first. All remaining
                    // auto margins become 16px.
                    if (paragraphList != null)
                    {
                        bool first = true;
                        foreach (var node in paragraphList)
                        {
                            if (node.Attributes["style"] == null)
                            {
                                first = false;
                                continue;
                            }

                            if (first)
                            {
                                node.Attributes["style"].Value = node.Attributes["style"].Value.Replace("mso-margin-top-alt:auto", "");
                                first = false;
                            }

                            node.Attributes["style"].Value = node.Attributes["style"].Value
                                .Replace("mso-margin-top-alt:auto", "margin-top:16px")
                                .Replace("mso-margin-bottom-alt:auto", "margin-bottom:16px");
                        }
                    }

                    //Process tds
                    HtmlNodeCollection tdWithParagraphList = doc.DocumentNode.SelectNodes("//td[descendant::p]");
                    // In each cell, the first paragraph loses its top auto margin and the last
                    // loses its bottom one. Because of the else-if, a lone paragraph that is both
                    // first and last loses only its top margin. A cell for which the selection
                    // returns nothing is skipped.
                    if (tdWithParagraphList != null)
                    {
                        foreach (var node in tdWithParagraphList)
                        {
                            HtmlNodeCollection paragraphListInTable = node.SelectNodes(".//p[not(ancestor::table)]");
                            if (paragraphListInTable == null)
                                continue;
                            HtmlNode first = paragraphListInTable.First();
                            HtmlNode last = paragraphListInTable.Last();

                            foreach (var pNode in paragraphListInTable)
                            {
                                if (pNode.Attributes["style"] == null)
                                    continue;

                                if (pNode.Equals(first))
                                {
                                    pNode.Attributes["style"].Value = pNode.Attributes["style"].Value.Replace("mso-margin-top-alt:auto", "");
                                }
                                else if (pNode.Equals(last))
                                {
                                    pNode.Attributes["style"].Value = pNode.Attributes["style"].Value.Replace("mso-margin-bottom-alt:auto", "");
                                }

                                pNode.Attributes["style"].Value = pNode.Attributes["style"].Value
                                    .Replace("mso-margin-top-alt:auto", "margin-top:16px")
                                    .Replace("mso-margin-bottom-alt:auto", "margin-bottom:16px");
                            }
                        }
                    }

                    result = doc.DocumentNode.OuterHtml;
                }

                //Process <li class=MsoListParagraph...>, Word 2013
                if (result.Contains("class=MsoListParagraph"))
                {
                    var doc = new HtmlDocument
                    {
                        OptionFixNestedTags = true
                    };
                    doc.LoadHtml(result);

                    //Process lists
                    HtmlNodeCollection listParagraphList = doc.DocumentNode.SelectNodes("//li[contains(@style, 'mso-list')]");

                    if (listParagraphList != null)
                    {
                        List<string> mso_listList = new List<string>();
                        string pattern_list = @"\s*(l\d+)\s+"; // for MSO 2013

                        // list all lists
                        foreach (var node in listParagraphList)
                        {
                            Match match = Regex.Match(node.Attributes["style"].Value, pattern_list);

                            if (match.Success)
                            {
                                string mso_list = match.Groups[1].Value;

                                if (!mso_listList.Contains(mso_list))
                                    mso_listList.Add(match.Groups[1].Value);
                            }
                        }

                        // process every list
                        foreach (var mso_list in mso_listList)
                        {
                            //select every paragraph in specific list
                            HtmlNodeCollection specificlistParagraphList = doc.DocumentNode.SelectNodes("//li[contains(@style, ':" + mso_list + "')]");

                            if (specificlistParagraphList != null)
                            {
                                foreach (var node in specificlistParagraphList)
                                {
                                    if (node.Attributes["style"] != null)
                                    {
                                        node.Attributes["style"].Value = node.Attributes["style"].Value
                                        .Replace("margin-left:-18.0pt", "margin-left:-14.0pt"); //some emailer are so poor..
                                    }
                                }
                            }

                        }

                        result = doc.DocumentNode.OuterHtml;
                    }
                }

                return result;
            }
            catch
            {
                return src;
            }
        }

        /// <summary>
        /// FormD splits letters from their combining accents, the accents are dropped, and FormC
        /// recomposes what remains. Example: "Příliš žluťoučký" becomes "Prilis zlutoucky". Letters
        /// that have no decomposition, such as "ø" or "ł", are kept as they are. Null gives null.
        /// </summary>
        public static string StripDiacritics(this string Input)
        {
            if (Input == null)
                return null;

            var trimmedText = Input.Normalize(NormalizationForm.FormD);

            var sb = new StringBuilder();

            foreach (var chr in trimmedText)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(chr) != UnicodeCategory.NonSpacingMark)
                    sb.Append(chr);
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// This method will crop a text over the first whitespace near its end.
        /// If there is no whitespace in the 10 characters before and after the newTextLength then crop the given
        /// text exact on the newTextLength and append '...' in the end of the cropped text.
        /// </summary>
        /// <param name="text">Original text to crop</param>
        /// <param name="newTextLength">New length of the text</param>
        /// <param name="tolerance">Maximal length of searching for a whitespace</param>
        /// <returns></returns>
        public static string CropTextToFirstWhitespace(string text, int newTextLength, int tolerance = 10)
        {
            Regex whitespaceMatch = new Regex(@"\s");

            if (string.IsNullOrEmpty(text) || text.Length < newTextLength)
                return text;

            int firstWhitespace1 = -1;
            int firstWhitespace2 = -1;

            // A failed Match reports Index 0, which the "> 0" tests below treat as not found. The
            // forward search starts at newTextLength itself.
            firstWhitespace1 = whitespaceMatch.Match(text, newTextLength).Index;
            firstWhitespace2 = Regex.Match(text.Substring(0, newTextLength), @"\s", RegexOptions.RightToLeft).Index;

            // Whitespace found ahead is preferred. For "The quick brown fox" with length 7, the
            // space at 9 lies below 17, so the result is "The quick ...". The backward search is
            // used only otherwise. For "Hi abcdefghijklmnopqrstuvwxyz" with length 10 and
            // tolerance 5, the last space at 2 is not above 5, so the text is hard-cut to "Hi
            // abcdefg...".
            if (firstWhitespace1 > 0 && firstWhitespace1 < (newTextLength + tolerance))
            {
                newTextLength = firstWhitespace1;
                return text.Substring(0, newTextLength) + " ...";
            }

            else if (firstWhitespace2 > 0 && firstWhitespace2 > (newTextLength - tolerance))
            {
                newTextLength = firstWhitespace2;
                return text.Substring(0, newTextLength) + " ...";
            }

            return text.Substring(0, newTextLength) + "...";
        }

        /// <summary>
        /// Replaces all whitespaces with single spaces and all whitespaces and breaklines with single spaces
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ReplaceWhitespaces(string input)
        {
            // Whitespace is collapsed before the breaks are replaced. A break next to a space
            // therefore leaves two spaces, so "a <br />b" gives "a  b". Null or empty input gives
            // "".
            if (!string.IsNullOrEmpty(input))
            {
                string output = Regex.Replace(input, @"\s+", " ");
                output = Regex.Replace(output, @"(\<br \/\>)+|(\<br\/\>)+", " ");
                return output;
            }

            return "";
        }
        /// <summary>
        /// Removes all html tags and extra whitespaces (&nbsp;s)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ScrubHtml(string value, bool keepMultiSpaces = false)
        {
            // Deletes the tags, turns the exact lowercase "&nbsp;" into spaces and trims the ends.
            // Unless keepMultiSpaces is set, it then collapses any run of two or more whitespace
            // characters. Example: "<b>a</b>&nbsp;&nbsp;b" gives "a b", or "a  b" when
            // keepMultiSpaces is set. Other entities stay encoded.
            if (!string.IsNullOrEmpty(value))
            {
                var step1 = Regex.Replace(value, @"<[^>]+>", "");
                var step2 = Regex.Replace(step1, @"&nbsp;", " ").Trim();

                if (!keepMultiSpaces)
                {
                    step2 = Regex.Replace(step2, @"\s{2,}", " ");
                }

                return step2;
            }

            return "";
        }

        /// <summary>
        /// Replaces multiple breaklines with html paragraphs
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string LinesForParagraphs(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Example: "x<br /><br />y" becomes "<p>x</p><p>y</p>". A single <br /> is kept
                // inside its paragraph, and three in a row leave a "<br />" at the start of the
                // next paragraph.
                return ("<p>" + value).Replace("<br /><br />", "</p><p>") + "</p>";
            }
            return "";
        }

        public static bool EndsWithAnyIgnoreCase(this string SourceString, string[] EndsToFind)
        {
            if (SourceString == null || EndsToFind == null)
                return false;

            // Both sides are lowercased with the current culture. An empty suffix matches any
            // source. A null source or array gives false.
            string sourceLower = SourceString.ToLower();

            for (int i = 0; i < EndsToFind.Length; i++)
            {
                if (sourceLower.EndsWith(EndsToFind[i].ToLower()))
                {
                    return true;
                }
            }

            return false;
        }

        public static string LikeFilterWoDiacritics(string AttrName, string Search)
        {
            return LikeFilterWoDiacritics(AttrName, Search, "AND");
        }

        /// <summary>
        /// Builds one accent- and case-insensitive LIKE condition per whitespace-separated term,
        /// joins the terms with AND, and prefixes the whole group with Operator. Example: Name with
        /// "jan nov" gives " AND ((LOWER(Name) LIKE LOWER(N'%jan%') COLLATE Latin1_General_CI_AI)
        /// AND (…'%nov%'…))". Empty Search gives "".
        /// </summary>
        public static string LikeFilterWoDiacritics(string AttrName, string Search, string Operator)
        {
            if (string.IsNullOrEmpty(Search))
                return "";

            Search = EscapeLikeValue(Search);

            string result = " " + Operator + " (";

            // Splitting with an empty separator array splits on whitespace. Consecutive spaces
            // produce empty terms, which become '%%' and match any non-null value.
            foreach (string item in Search.Split(Array.Empty<char>()))
            {
                string search = string.Format("(LOWER({0}) LIKE LOWER(N'%{1}%') COLLATE Latin1_General_CI_AI)", AttrName, item);

                // A result still equal to the bare prefix means this is the first term, so no AND
                // is needed in front of it.
                if (result != " " + Operator + " (")
                    result += " AND ";

                result += search;
            }

            result += ")";

            return result;
        }

        /// <summary>
        /// Creates link with href={url} and text ={linkText}
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string CreateHtmlLink(string url, string linkText)
        {
            return "<a href=\"" + url + "\">" + linkText + "</a>";
        }

        ///<summary>
        /// Replaces properly EOL symbols in text with html <br> tags
        /// Don't forget to mark the text as safe html before rendering it in the browser or the browser will escape it again
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ReplaceNewLinesWithBr(this string text)
        {
            // Each "\r\n", "\r" or "\n" becomes "<br />".
            return text.ReplaceLineEndings("<br />");
        }

        /// <summary>
        /// Doubles single quotes so the text can be used inside an SQL string literal
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string EscapeSqlQuotes(string text)
        {
            if (text == null)
                return null;
            // Only apostrophes are handled here. Unlike EscapeLikeValue, the LIKE wildcards stay
            // active.
            return text.Replace("'", "''");
        }

        public static string ReplaceURLWithHtmlLink(this string text)
        {
            Regex r = new Regex("\\b((?:https?://|www\\.)\\S+)\\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            return r.Replace(text, "<a href=\"$1\" target=\"_blank\">$1</a>");
        }

        /// <summary>
        /// Finds every <a> together and sets the value of its target attribute unless it is already _blank
        /// Sets attribute rel="noopener noreferrer" in case of target="_blank" to prevent security vulnerabilities
        /// </summary>
        /// <param name="document"></param>
        /// <param name="targetValue">target attribute value</param>
        public static void SetLinksTarget(HtmlDocument document, string targetValue)
        {
            // Changes the document in place. Anchors whose target is already exactly "_blank" keep
            // it. Every anchor that ends up with target "_blank" also gets its rel set.
            foreach (HtmlNode link in document.DocumentNode.Descendants("a"))
            {
                if (link.GetAttributeValue("target", string.Empty) != "_blank")
                {
                    link.SetAttributeValue("target", targetValue);
                }
                SecureTargetBlankLink(link);
            }
        }

        /// <summary>
        /// Words are split on spaces only. Empty words are dropped, and each word gets an
        /// upper-case first letter and lower-case rest before the final step strips all whitespace.
        /// Example: "hello  wORLD" gives "HelloWorld", while "a\tb c" gives "AbC" because the tab
        /// is removed instead of starting a new word.
        /// </summary>
        public static string PascalCase(this string word)
        {
            if (string.IsNullOrEmpty(word))
                return string.Empty;
            return Regex.Replace(string.Join(" ", word.Split(' ').Select(w => w.Trim()).Where(w => w.Length > 0).Select(w => w.Substring(0, 1).ToUpper() + w.Substring(1).ToLower())), @"\s+", "");
        }

        /// <summary>
        /// Sets the value of target attribute of every <a></a> element in given html unless it is already _blank
        /// Sets attribute rel="noopener noreferrer" in case of target="_blank" to prevent security vulnerabilities
        /// </summary>
        /// <param name="htmlDocument"></param>
        /// <param name="targetValue">target attribute value</param>
        /// <returns></returns>
        public static string SetLinksTarget(string htmlDocument, string targetValue)
        {
            // The markup is parsed without nested-tag fixing, updated through the document
            // overload, and returned as the re-serialized HTML.
            var doc = new HtmlDocument()
            {
                OptionFixNestedTags = false
            };
            doc.LoadHtml(htmlDocument);
            SetLinksTarget(doc, targetValue);
            return doc.DocumentNode.OuterHtml;
        }

        private static void SecureTargetBlankLink(HtmlNode href)
        {
            if (href.GetAttributeValue("target", "") == "_blank")
            {
                // The rel attribute is replaced as a whole, so any other rel values on a "_blank"
                // link are lost.
                href.SetAttributeValue("rel", "noopener noreferrer");
            }
        }

        /// <summary>
        /// Targets are left untouched; only the anchors that already have target "_blank" receive
        /// the rel attribute.
        /// </summary>
        public static string SecureTargetBlankLinks(this string htmlDocument)
        {
            var doc = new HtmlDocument()
            {
                OptionFixNestedTags = false
            };
            doc.LoadHtml(htmlDocument);
            foreach (HtmlNode link in doc.DocumentNode.Descendants("a"))
            {
                SecureTargetBlankLink(link);
            }
            return doc.DocumentNode.OuterHtml;
        }

        public static string GetColorWihtoutHashtag(string text)
        {
            return text.Replace("#", "");
        }

        public static string EscapeApostrophes(this string input)
        {
            // Each apostrophe becomes a backslash followed by an apostrophe. Existing backslashes
            // are not doubled.
            return input.Replace("'", @"\'");
        }

        /// <summary>
        /// C# implementation of JavaScript's string.replace(/\r\n|\r|\n/g, server.EOL);
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ReplaceLineEndings(this string text, string lineEnd)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // "\r\n" is collapsed first so that it counts as one line end rather than two.
                // Example: "a\r\nb\rc\n" with "<br>" gives "a<br>b<br>c<br>". Null or empty text
                // is returned as is.
                return text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", lineEnd);
            }
            return text;
        }

        /// <summary>
        /// C# implementation of JavaScript's string.replace(/\r\n|\r|\n/g, "\r\n");
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string NormalizeLineEndings(this string text)
        {
            return ReplaceLineEndings(text, "\r\n");
        }
        /// <summary>
        /// Returns a string with its first letter in upper case
        /// </summary>
        /// <param name="input">A string to apply a conversion to</param>
        /// <returns>The converted string</returns>
        public static string FirstCharToUpper(this string input)
        {
            // Null and empty input throw. Only the first character is uppercased, using the
            // current culture, and the rest is left as it is, so "éclair" gives "Éclair".
            switch (input)
            {
                case null: throw new ArgumentNullException(nameof(input));
                case "": throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));
                default: return input.First().ToString().ToUpper() + input.Substring(1);
            }
        }

        public static object ParseColumnValue(string colType, string value)
        {
            // result holds the original text, so an unknown colType or a failed parse returns the
            // input string untouched, commas included.
            object result = value;
            if (colType == "float")
            {
                // Commas are read as decimal points, so "1,5" parses to 1.5f. A value that uses
                // commas as thousands separators, such as "1,234.5", becomes "1.234.5" and fails
                // to parse.
                value = value.Replace(',', '.');

                float floatValue;

                if (float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out floatValue))
                {
                    result = floatValue;
                }
            }
            else if (colType == "bit")
            {
                // Only "-1" yields true. Any other text, including "1" and "true", yields false.
                result = (value == "-1");
            }
            else if (colType == "int")
            {
                int intValue;
                // int and DateTime are parsed with the current culture.
                if (int.TryParse(value, out intValue))
                { result = intValue; }
            }
            else if (colType == "datetime")
            {
                DateTime dateTimeValue;
                if (DateTime.TryParse(value, out dateTimeValue))
                {
                    result = dateTimeValue;
                }
            }
            else if (colType == "date")
            {
                DateTime dateTimeValue;
                if (DateTime.TryParse(value, out dateTimeValue))
                {
                    // The "date" type returns a string in the current culture's short date
                    // pattern, not a DateTime.
                    result = dateTimeValue.ToString("d");
                }
            }

            return result;
        }

        public static string TrimSubjectAbbreviations(string subject)
        {
            // Non-captured substring, followed by colon, zero or more spaces before it,
            // lazily repeated, may occur in the beginning
            subject = Regex.Replace(subject, @"(?i)^(?>(?:re|fwd|fw|fyi) *: *)*", "");
            subject = subject.Trim();
            return subject;
        }

        // Patterns compiled once
        private static readonly Regex PureNumber =
            new(@"^[+-]?\d+([.,]\d+)?$",
                RegexOptions.Compiled);

        /// <summary>
        /// Three or more letters, digits or hyphens that include at least one digit or hyphen. This
        /// matches "AB-12" and "123", and also hyphenated words such as "well-known".
        /// </summary>
        private static readonly Regex IdOrCode =
            new(@"^(?=.*[\d-])[A-Z0-9-]{3,}$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// A "0", then x, b, o or a, then hex digits only, such as "0x1F".
        /// </summary>
        private static readonly Regex HexBinOct =
            new(@"^0[XBOA][0-9A-F]+$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Digit groups of 1–4, 1–2 and 1–4 separated by '-', '/' or '.', optionally followed by a
        /// space or 'T' and hh:mm with optional :ss.
        /// </summary>
        private static readonly Regex DateTimestamp =
            new(@"^\d{1,4}[-/\.]\d{1,2}[-/\.]\d{1,4}([ T]\d{2}:\d{2}(:\d{2})?)?$",
                RegexOptions.Compiled);

        /// <summary>
        /// Five hex groups of 8-4-4-4-12 separated by hyphens, with no braces.
        /// </summary>
        private static readonly Regex Uuid =
            new(@"^[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Sixteen or more hex digits and nothing else.
        /// </summary>
        private static readonly Regex HexHash =
            new(@"^[0-9A-F]{16,}$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Returns true for anything that should not be sent to semantic search.
        /// </summary>
        public static bool IsBadForSemanticSearch(this string input)
        {
            // Works on the trimmed text. Null or whitespace returns true, and so does anything
            // shorter than three characters.
            if (string.IsNullOrWhiteSpace(input))
                return true;

            string text = input.Trim();

            // 1. Length gate
            if (text.Length < 3)
                return true;

            // 2. Known invalid shapes ─ cheap early outs
            if (PureNumber.IsMatch(text)) return true;
            // The checks run in order and the first match returns true. The earlier PureNumber
            // check accepts an optional sign and one '.' or ',' decimal part, such as "-12,5".
            if (IdOrCode.IsMatch(text)) return true;
            if (HexBinOct.IsMatch(text)) return true;
            if (DateTimestamp.IsMatch(text)) return true;
            if (Uuid.IsMatch(text)) return true;
            if (HexHash.IsMatch(text)) return true;

            // 3. Low-letter-density check
            //    ≥ 40 % letters is a quick proxy for “looks like language”
            double letters = text.Count(char.IsLetter);
            // The letter share counts the whole trimmed text, spaces and punctuation included.
            // "ab12 34" has 2 letters out of 7, about 0.29, so it is rejected. "order 123" has 5
            // out of 9, about 0.56, so it passes.
            if (letters / text.Length < 0.4)
                return true;
            return false;
        }
    }
}
