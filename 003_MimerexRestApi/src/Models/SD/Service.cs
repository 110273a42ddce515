/*
 * Describes one service-catalogue entry: its names and contact data, folder and catalogue flags,
 * hierarchy ids, tile look, order and custom items. It also builds hypermedia links from the ids.
 * Form has no DataMember, so it stays off the wire and serves only in code.
 */
using Mimerex.Rest.Api.Models.AM;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using System;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class Service
    {
        #region Properties

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "nameShort")]
        public string NameShort { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "phone")]
        public string Phone { get; set; }

        [DataMember(Name = "isFolder")]
        public bool IsFolder { get; set; }

        [DataMember(Name = "isShownInServiceCatalogue")]
        public bool IsShownInServiceCatalogue { get; set; }

        [DataMember(Name = "isHomePageLinksFolder")]
        public bool IsHomePageLinksFolder { get; set; }

        /// <summary>
        /// Both ids are optional. When either is null, the matching link in Links is null instead
        /// of pointing nowhere.
        /// </summary>
        [DataMember(Name = "targetServiceId")]
        public int? TargetServiceId { get; set; }

        [DataMember(Name = "keywords")]
        public string Keywords { get; set; }

        [DataMember(Name = "parentServiceId")]
        public int? ParentServiceId { get; set; }

        [DataMember(Name = "tileColor")]
        public int? TileColor { get; set; }

        [DataMember(Name = "iconId")]
        public int IconId { get; set; }

        /// <summary>
        /// The icon image as a stream, kept next to IconId.
        /// </summary>
        [DataMember(Name = "icon")]
        public Stream Icon { get; set; }

        /// <summary>
        /// Nullable float, so entries may have no position.
        /// </summary>
        [DataMember(Name = "order")]
        public float? Order { get; set; }

        [DataMember(Name = "customFormUrl")]
        public string CustomFormUrl { get; set; }

        [DataMember(Name = "customItems")]
        public CustomItemWrapper CustomItems { get; set; }

        public IEnumerable<NewRequestColumn> Form { get; set; }

        /// <summary>
        /// Rebuilt on every read from the current Id, ParentServiceId and TargetServiceId, so it
        /// always matches them. The empty setter drops incoming "links" values during
        /// deserialization. Example: with Id 42, ParentServiceId null and TargetServiceId 7, self
        /// is "services/42", parentService is null, childServices is
        /// "services?$filter=parentServiceId eq 42" and targetService is "services/7".
        /// </summary>
        [DataMember(Name = "links")]
        public ServiceLinks Links
        {
            get
            {
                return new ServiceLinks()
                {
                    Self = new Link(String.Format("services/{0}", Id)),

                    ParentService = ParentServiceId.HasValue ?
                        new Link(String.Format("services/{0}", ParentServiceId)) : null,

                    ChildServices = new Link(String.Format("services?$filter=parentServiceId eq {0}", Id)),

                    TargetService = TargetServiceId.HasValue ?
                        new Link(String.Format("services/{0}", TargetServiceId)) : null,
                };
            }
            set { }
        }

        #endregion
    }
}
