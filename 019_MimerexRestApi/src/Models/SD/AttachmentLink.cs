/*
 * Names an attachment and builds its link from its id; the four owner ids are kept out of
 * serialized output.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class AttachmentLink
    {

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "id")]
        public int? Id { get; set; }

        /// <summary>
        /// Computed from Id on every read, so Id 42 gives "attachments/42" and a null Id gives
        /// "attachments/"; the empty setter discards any incoming value.
        /// </summary>
        [DataMember(Name = "link")]
        public string? Link { get { return $"attachments/{Id}"; } set { } }

        //private backing links
        [IgnoreDataMember]
        public int? ApprovalItemId { get; set; }

        [IgnoreDataMember]
        public int? ActId { get; set; }

        [IgnoreDataMember]
        public int? NewsId { get; set; }

        [IgnoreDataMember]
        public int? ArticleId { get; set; }
    }
}
