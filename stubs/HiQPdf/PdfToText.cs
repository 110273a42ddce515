// A stand-in for the HiQPdf PDF-to-text converter, written for this project: reads the text of
// every page through PdfPig, pages separated by a line break.
using System.IO;
using System.Linq;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace HiQPdf.Next
{
    public enum PdfToTextLayout
    {
        /// <summary>The text in the order the file holds it.</summary>
        Raw = 0,
        /// <summary>The text in reading order, lines as laid out.</summary>
        OriginalLayout = 1,
    }

    public class PdfToTextConverter
    {
        public PdfToTextLayout TextLayout { get; set; }

        public string ConvertToText(Stream pdf)
        {
            using var document = PdfDocument.Open(pdf);
            var sb = new StringBuilder();
            foreach (var page in document.GetPages())
            {
                sb.Append(TextLayout == PdfToTextLayout.OriginalLayout ? ContentOrderTextExtractor.GetText(page) : page.Text);
                sb.Append('\n');
            }
            return sb.ToString();
        }

        public string ConvertToText(byte[] pdf) => ConvertToText(new MemoryStream(pdf));
    }
}

namespace HiQPdf
{
    // The older namespace of the same library: the converter and its layout choice as the older code names them.
    public enum PdfToTextLayout
    {
        Raw = 0,
        OriginalLayout = 1,
    }

    public class PdfToTextConverter
    {
        public PdfToTextLayout TextLayout { get; set; }

        public string ConvertToText(Stream pdf)
            => new HiQPdf.Next.PdfToTextConverter { TextLayout = (HiQPdf.Next.PdfToTextLayout)TextLayout }.ConvertToText(pdf);
    }
}
