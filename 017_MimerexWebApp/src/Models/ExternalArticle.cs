/*
 * Plain data holder for an external article's name, annotation, modification time and URL.
 */
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models
{
    public class ExternalArticle
    {
        public string Name { get; set; }
        public string Annotation { get; set; }
        public DateTime Modified { get; set; }
        public string Url { get; set; }
    }
}
