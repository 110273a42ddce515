using System.Web;
using AL = Mimerex.Context.MimerexEntities;
using Mimerex.Context;
using Mimerex.Context.Resources;
using Mimerex.Global.ExceptionHandling;
using Mimerex.Global.TaskProcessing;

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
