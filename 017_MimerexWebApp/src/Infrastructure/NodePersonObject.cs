/*
 * Plain data holder pairing a node id with a user string.
 */
namespace Mimerex.WebApp.Infrastructure
{
    public class NodePersonObject
    {
        public int NodeId { get; set; }

        public string NodeUser { get; set; }
    }
}
