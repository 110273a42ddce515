/*
 * Plain holder for one node's label: its HTML, print template id, label name and PDF bytes.
 */
using System.Web;
using Mimerex.Context;

namespace Mimerex.API.AM.Model.Print
{
    class AssetLabelModel
    {
        public int NodeId { get; set; }
        public string Html { get; set; }
        public int PrintTemplateId { get; set; }
        public string AssetLabelName { get; set; }
        public byte[] PdfFile { get; set; }
    }
}
