/*
 * Carries a rating for an article as a nullable bool, and defines the self-link holder that
 * KnowledgeBaseArticle returns.
 */
using System.Runtime.Serialization;
using Mimerex.RestApi.Models.AM;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class KnowledgeFeedback
    {
        [DataMember(Name = "rating")]
        public bool? Rating { get; set; }
    }

    public class KnowledgeLinks
    {
        [DataMember(Name = "self")]
        public Link? Self { get; set; }
    }
}
