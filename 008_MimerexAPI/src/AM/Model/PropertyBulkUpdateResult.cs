using System.Collections.Generic;

namespace Mimerex.API.AM.Model
{
    /// <summary>
    /// What a bulk property write left out: the objects the person may not change the property
    /// on, the objects without the property, and the error an automatic action gave.
    /// </summary>
    public class PropertyBulkUpdateResult
    {
        public IEnumerable<int> UnauthorizedObjectIds { get; set; } = new List<int>();

        public IEnumerable<int> MissingPropertyObjectIds { get; set; } = new List<int>();

        public string ErrorMessage { get; set; }
    }
}
