/*
 * Refers to an object by its ObjectId, which is also its key, and adds a link built from it.
 */
using Mimerex.Rest.Api.Models.AM;
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class TicketObjectLink
    {
        #region Properties

        [Key]
        [DataMember(Name = "objectId")]
        public int ObjectId { get; set; }

        /// <summary>
        /// The C# name _links matches its wire name. Like the other link properties, it is computed
        /// from ObjectId on every read and ignores set values, so ObjectId 9 gives "objects/9".
        /// </summary>
        [DataMember(Name = "_links")]
        public ObjectLinkLinks _links
        {
            get
            {
                return new ObjectLinkLinks()
                {
                    Object = new Link(String.Format("objects/{0}", ObjectId)),
                };
            }
            set { }
        }

        #endregion
    }
}
