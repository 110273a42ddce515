/*
 * Holds a request to add software missing from the library; GetProductInfo renders its products as
 * CRLF-separated text.
 */
using System.Linq;
using System.Collections.Generic;

namespace Mimerex.API.AM.Model.SwLibrary
{
    public class AddUnknownSwRequest
    {
        public IEnumerable<SwLibProduct> Products { get; set; }
        public int? FromPersonId { get; set; }
        public bool NotifyOnLibUpdate { get; set; }
        public string ContactEmail { get; set; }

        public string GetProductInfo()
        {
            if (Products == null || !Products.Any())
            {
                return string.Empty;
            }

            // Each line is the name, a space, then the description in parentheses if present:
            // Editor with text and Viewer with none give "Editor (text)" and "Viewer " with a
            // trailing space.
            return string.Join("\r\n", Products.Select(p => p.Name + " " + (!string.IsNullOrEmpty(p.Description) ? $"({p.Description})" : string.Empty)));
        }
    }

    public class ProductDetail
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Producer { get; set; }
        public string Language { get; set; }
    }
}
