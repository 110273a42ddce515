using AL = Mimerex.Context.MimerexEntities;
using Mimerex.Context;
using Mimerex.Context.Resources;
using Mimerex.Global.ExceptionHandling;
using Mimerex.Global.TaskProcessing;

namespace Mimerex.API.AM.Model.Print
{
    /// <summary>
    /// Pairs a node id with a string value for that node.
    /// </summary>
    class AssetCodeData
    {
        public int NodeId { get; set; }
        public string Data { get; set; }
    }
}
