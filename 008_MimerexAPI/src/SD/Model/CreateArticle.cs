/*
 * Input for a new knowledge article: title, annotation, visibility to requesters, ordering, linked
 * service ids and HTML text.
 */
using Mimerex.API.Common.Model;

namespace Mimerex.API.SD.Model
{
    public class CreateArticle
    {
        public string Title { get; set; }
        public string Annotation { get; set; }
        public bool DisplayToRequesters { get; set; }
        public int DisplayOrder { get; set; }
        public List<int> AssignedServices { get; set; }
        
        public HtmlTextModel TextWithAttachmentsModel { get; set; }
    }
}
