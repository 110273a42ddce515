using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.Infrastructure;

public partial class Person
{
    /// <summary>
    /// Whether the signed-in person may read the node: a read right on it, or read access through
    /// the person's own node (the current person service's check, cached for a few seconds).
    /// </summary>
    public bool HaveNodeReadRight(int nodeId)
    {
        return DIContainerAccessor.Get<ICurrentPersonService>().HaveNodeReadRight(nodeId);
    }
}
