/*
 * Holds the fields for creating a knowledge base article: name, annotation, HTML text, visibility
 * to requesters, order, services and attachments.
 */
using System.Runtime.Serialization;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class CreateKnowledge
    {
        [DataMember(Name = "name")]
        public string? Name { get; set; }

        [DataMember(Name = "annotation")]
        public string? Annotation { get; set; }

        /// <summary>
        /// Several wire names differ from the property names: textHtml fills Content,
        /// showToRequester fills DisplayToRequesters, order fills DisplayOrder, and services fills
        /// AssignedServices.
        /// </summary>
        [DataMember(Name = "textHtml")]
        public string? Content { get; set; }

        [DataMember(Name = "showToRequester")]
        public bool DisplayToRequesters { get; set; } = false;

        [DataMember(Name = "order")]
        public int? DisplayOrder { get; set; }

        [DataMember(Name = "services")]
        public List<ServiceIdWrapper>? AssignedServices { get; set; }

        [DataMember(Name = "attachments")]
        public List<Attachment>? Attachments { get; set; }
    }

    public record ServiceIdWrapper
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }
    }
}
