using System.Web;
using Mimerex.Context;

namespace Mimerex.API.AM.Model.Print
{
    /// <summary>
    /// Pairs a node id with the label HTML produced for it.
    /// </summary>
    class AssetLabelModel
    {
        public int NodeId { get; set; }
        public string Html { get; set; }
    }
}
