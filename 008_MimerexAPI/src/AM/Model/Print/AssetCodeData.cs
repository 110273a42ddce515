/*
 * Pairs a node id with a data string; a plain holder without logic.
 */
using Mimerex.Context;

namespace Mimerex.API.AM.Model.Print
{
    class AssetCodeData
    {
        public int NodeId { get; set; }
        public string Data { get; set; }
    }
}
