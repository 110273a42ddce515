// A stand-in for the HiQPdf.Next HTML-to-PDF converter, written for this project. It renders no
// layout: it takes the HTML's text (block elements and <br> start new lines, table cells are
// separated by spaces) and writes it as lines of text on pages of the set size, orientation and
// margins, with the footer's text at the bottom of every page, through PdfPig's document builder.
// The font is DejaVu Sans where the system has it, else the standard Helvetica (ASCII only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace HiQPdf.Next
{
    /// <summary>The serial number the program sets; kept as set, checked by nothing here.</summary>
    public static class Licensing
    {
        public static string SerialNumber { get; set; }
    }

    public enum PdfPageOrientation
    {
        Portrait = 0,
        Landscape = 1,
    }

    /// <summary>A page size in points (1/72 inch).</summary>
    public class PdfPageSize
    {
        public PdfPageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }
        public float Height { get; }

        public static PdfPageSize A4 => new(595f, 842f);
        public static PdfPageSize A3 => new(842f, 1191f);
        public static PdfPageSize A5 => new(420f, 595f);
        public static PdfPageSize Letter => new(612f, 792f);
    }

    /// <summary>Page margins in points.</summary>
    public class PdfMargins
    {
        public PdfMargins(float all) : this(all, all, all, all) { }

        public PdfMargins(float left, float right, float top, float bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public float Left { get; }
        public float Right { get; }
        public float Top { get; }
        public float Bottom { get; }
    }

    /// <summary>HTML shown at the top or bottom of each page; Height is in points.</summary>
    public class PdfHtmlHeaderFooter
    {
        public string Html { get; set; }
        public float Height { get; set; }
    }

    public class PdfDocumentControl
    {
        public PdfPageSize PageSize { get; set; } = PdfPageSize.A4;
        public PdfPageOrientation PageOrientation { get; set; } = PdfPageOrientation.Portrait;
        public PdfMargins Margins { get; set; } = new(36f);
        public bool PrintBackgrounds { get; set; }
        public bool AutoResizePdfPageWidth { get; set; } = true;
        public bool AutoResizePdfPageHeight { get; set; }
        public bool DisplayHeaderFooter { get; set; }
        public PdfHtmlHeaderFooter PdfHtmlHeader { get; } = new();
        public PdfHtmlHeaderFooter PdfHtmlFooter { get; } = new();
    }

    public class HtmlToPdf
    {
        private const double FontSize = 10;
        private const double LineHeight = 13;
        private const string SystemFont = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        public PdfDocumentControl Document { get; } = new();

        /// <summary>Converts HTML into the bytes of a PDF document.</summary>
        public byte[] ConvertHtmlToMemory(string html, string baseUrl)
        {
            // The baseUrl argument is ignored here, so no images, style sheets or linked resources
            // are loaded, unlike HiQPdf, which resolves relative URLs in the HTML against it.
            var doc = Document;
            double width = doc.PageSize.Width, height = doc.PageSize.Height;
            if (doc.PageOrientation == PdfPageOrientation.Landscape && height > width)
                (width, height) = (height, width);
            var m = doc.Margins ?? new PdfMargins(0);

            var builder = new PdfDocumentBuilder();
            var helvetica = builder.AddStandard14Font(Standard14Font.Helvetica);
            var font = File.Exists(SystemFont) ? builder.AddTrueTypeFont(File.ReadAllBytes(SystemFont)) : helvetica;
            void Write(PdfPageBuilder page, string line, double x, double y)
            {
                if (font != helvetica)
                {
                    try
                    {
                        page.AddText(line, FontSize, new PdfPoint(x, y), font);
                        return;
                    }
                    catch (InvalidOperationException)
                    {
                        // a character the font lacks: written in Helvetica below
                    }
                }
                page.AddText(ToAscii(line), FontSize, new PdfPoint(x, y), helvetica);
            }

            double usableWidth = Math.Max(FontSize * 4, width - m.Left - m.Right);
            // Helvetica averages about half an em per character.
            int maxChars = Math.Max(10, (int)(usableWidth / (FontSize * 0.5)));
            var lines = Wrap(HtmlText.Lines(html), maxChars);
            var header = doc.PdfHtmlHeader.Html != null ? Wrap(HtmlText.Lines(doc.PdfHtmlHeader.Html), maxChars) : new List<string>();
            var footer = doc.PdfHtmlFooter.Html != null ? Wrap(HtmlText.Lines(doc.PdfHtmlFooter.Html), maxChars) : new List<string>();

            double top = height - m.Top - Math.Max(doc.PdfHtmlHeader.Height, header.Count * LineHeight);
            double bottom = m.Bottom + Math.Max(doc.PdfHtmlFooter.Height, footer.Count * LineHeight);
            int perPage = Math.Max(1, (int)((top - bottom) / LineHeight));

            int index = 0;
            do
            {
                var page = builder.AddPage(width, height);
                double y = height - m.Top - LineHeight;
                foreach (var line in header)
                {
                    Write(page, line, m.Left, y);
                    y -= LineHeight;
                }
                y = top - LineHeight;
                foreach (var line in lines.Skip(index).Take(perPage))
                {
                    if (line.Length > 0)
                        Write(page, line, m.Left, y);
                    y -= LineHeight;
                }
                y = m.Bottom + (footer.Count - 1) * LineHeight;
                foreach (var line in footer)
                {
                    Write(page, line, m.Left, y);
                    y -= LineHeight;
                }
                index += perPage;
            }
            while (index < lines.Count);

            return builder.Build();
        }

        private static List<string> Wrap(IEnumerable<string> lines, int maxChars)
        {
            var result = new List<string>();
            foreach (var raw in lines)
            {
                string line = raw.Replace("\t", "    ");
                while (line.Length > maxChars)
                {
                    int cut = line.LastIndexOf(' ', maxChars);
                    if (cut <= 0)
                        cut = maxChars;
                    result.Add(line[..cut].TrimEnd());
                    line = line[cut..].TrimStart();
                }
                result.Add(line);
            }
            return result;
        }

        // The standard Helvetica font as PdfPig writes it has the ASCII characters only: accents are
        // dropped (č -> c) and anything else becomes '?'.
        private static string ToAscii(string text)
        {
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\t')
                    sb.Append("    ");
                else if (c >= 0x20 && c <= 0x7E)
                    sb.Append(c);
                else if (c == '\u2013' || c == '\u2014')
                    sb.Append('-');
                else if (c == '\u2018' || c == '\u2019')
                    sb.Append('\'');
                else if (c == '\u201C' || c == '\u201D')
                    sb.Append('"');
                else
                {
                    string decomposed = c.ToString().Normalize(NormalizationForm.FormD);
                    char first = decomposed[0];
                    sb.Append(first >= 0x20 && first <= 0x7E ? first : c == '\u00A0' ? ' ' : '?');
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>The text of an HTML document, as lines.</summary>
    internal static class HtmlText
    {
        private static readonly HashSet<string> Blocks = new(StringComparer.OrdinalIgnoreCase)
        {
            "p", "div", "br", "tr", "li", "h1", "h2", "h3", "h4", "h5", "h6", "table", "ul", "ol", "section",
            "header", "footer", "article", "hr", "pre", "blockquote", "title", "dt", "dd",
        };

        public static List<string> Lines(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html ?? "");
            var sb = new StringBuilder();
            Walk(doc.DocumentNode, sb);
            return sb.ToString()
                .Split('\n')
                .Select(l => System.Text.RegularExpressions.Regex.Replace(l, @"[ \t\u00A0]+", " ").Trim())
                .Aggregate(new List<string>(), (acc, l) =>
                {
                    // No more than one empty line in a row.
                    if (l.Length > 0 || acc.Count > 0 && acc[^1].Length > 0)
                        acc.Add(l);
                    return acc;
                });
        }

        private static void Walk(HtmlNode node, StringBuilder sb)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Text:
                    sb.Append(HtmlEntity.DeEntitize(((HtmlTextNode)node).Text).Replace('\r', ' ').Replace('\n', ' '));
                    return;
                case HtmlNodeType.Comment:
                    return;
            }
            string name = node.Name;
            if (name is "script" or "style" or "head" && node.NodeType == HtmlNodeType.Element)
                return;
            bool block = Blocks.Contains(name);
            if (block)
                sb.Append('\n');
            foreach (var child in node.ChildNodes)
                Walk(child, sb);
            if (name is "td" or "th")
                sb.Append("  ");
            if (block)
                sb.Append('\n');
        }
    }
}
