/*
 * Links a ticket to an object by ObjectId, which [Key] marks as the entry's identity, and exposes
 * a computed link to that object.
 */
using Mimerex.RestApi.Models.AM;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class TicketObjectLink
    {
        [Key]
        [DataMember(Name = "objectId")]
        public int ObjectId { get; set; }

 
        /// <summary>
        /// Rebuilt on each read; ObjectId 9 gives objects/9, and the empty setter drops incoming
        /// values.
        /// </summary>
        [DataMember(Name = "_links")]
        public ObjectLinkLinks _links
        {
            get
            {
                var links = new ObjectLinkLinks 
                { 
                    Object = new Link($"objects/{ObjectId}") 
                };

                return links;
            }
            set { }
        }
    }
}
