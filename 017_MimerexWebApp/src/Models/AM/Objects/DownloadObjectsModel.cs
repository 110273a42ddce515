/*
 * Request to download the given objects, optionally with their subtrees.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.AM.Objects;

public class DownloadObjectsModel
{
    public IEnumerable<int> ObjectIds { get; set; }

    public bool IncludeSubtree { get; set; }
}
