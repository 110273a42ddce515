/*
 * Service-catalogue entry exchanged by the REST API, carrying its id, texts, flags, hierarchy ids
 * and custom items. The links member is not stored. It is rebuilt from Id, ParentServiceId and
 * TargetServiceId every time it is read, so these ids must be set before serialization for the
 * links to be right.
 */
using Mimerex.API;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class Service : ICustomItemEntity
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }


        [DataMember(Name = "name")]
        public string Name { get; set; }


        [DataMember(Name = "nameShort")]
        public string NameShort { get; set; }


        [DataMember(Name = "description")]
        public string Description { get; set; }


        [DataMember(Name = "descriptionHtml")]
        public string DescriptionHtml { get; set; }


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


        [DataMember(Name = "icon")]
        public Stream? Icon { get; set; }


        [DataMember(Name = "order")]
        public float? Order { get; set; }


        [DataMember(Name = "customFormUrl")]
        public string CustomFormUrl { get; set; }


        /// <summary>
        /// IgnoreDataMember keeps this value out of the payload, so it is neither read from nor
        /// written to the wire by the data contract serializer.
        /// </summary>
        [IgnoreDataMember]
        public int ObjectKindId { get; set; }


        [DataMember(Name = "customItems")]
        public CustomItemWrapper CustomItems { get; set; }


        /// <summary>
        /// Form has no DataMember, so a serializer that honours DataContract leaves it out of the
        /// payload.
        /// </summary>
        public IEnumerable<NewRequestColumn> Form { get; set; }


        [DataMember(Name = "links")]
        public ServiceLinks Links
        {
            get
            {
                // Each read builds a fresh ServiceLinks. For Id 12 with ParentServiceId 3 and no
                // target, Self is services/12, ParentService is services/3, ChildServices is
                // services?$filter=parentServiceId eq 12 and TargetService is null.
                var links = new ServiceLinks
                {
                     Self = new Link($"services/{Id}"),
                     ParentService = ParentServiceId == null ? null : new Link($"services/{ParentServiceId}"),
                     ChildServices = new Link($"services?$filter=parentServiceId eq {Id}"),
                     TargetService = TargetServiceId == null ? null : new Link($"services/{TargetServiceId}"),
                };

                return links;
            }
            // The setter discards incoming values, so links sent by a client are ignored and the
            // getter always reflects the current ids.
            set { }
        }
    }
}
