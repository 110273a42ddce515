/*
 * Defines the serialized shape of an asset check and the link objects attached to an asset check,
 * its assets and its reader files. Each class is a data contract whose JSON keys come from the
 * DataMember names, and the asset check builds its own links from Id every time they are read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.AM
{
    [DataContract]
    public class AssetCheck
    {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public int? Id { get; set; }

        [DataMember(Name = "createdDate", EmitDefaultValue = false)]
        public DateTimeOffset? CreatedDate { get; set; }

        [DataMember(Name = "closedDate", EmitDefaultValue = false)]
        public DateTimeOffset? ClosedDate { get; set; }

        [DataMember(Name = "description", EmitDefaultValue = false)]
        public string Description { get; set; }

        /// <summary>
        /// Without EmitDefaultValue = false, this flag and Assets are always written, even when
        /// they are false or null.
        /// </summary>
        [DataMember(Name = "assetSelectionLocked")]
        public bool AssetSelectionLocked { get; set; }

        [DataMember(Name = "assets")]
        public List<AssetCheckAsset> Assets { get; set; }

        /// <summary>
        /// Rebuilt from Id on every get, so it is never null and is always emitted. With a null Id
        /// the paths become "assetChecks/" and "assetChecks//assets". The empty setter discards any
        /// _links value that arrives on input.
        /// </summary>
        [DataMember(Name = "_links", EmitDefaultValue = false)]
        public AssetCheckLinks Links
        {
            get
            {
                return new AssetCheckLinks
                {
                    Self = new Link($"assetChecks/{Id}"),
                    Assets = new Link($"assetChecks/{Id}/assets"),
                };
            }
            set { }//DO NOTHING
        }

        [DataMember(Name = "readerFiles")]
        public List<AssetCheckReaderFile> ReaderFiles { get; set; }
    }

    [DataContract]
    public class AssetCheckReaderFileLinks
    {
        [DataMember(Name = "self")]
        public Link Self { get; set; }

        /// <summary>
        /// Serialized under the key "object", not "assets".
        /// </summary>
        [DataMember(Name = "object")]
        public Link Assets { get; set; }

        [DataMember(Name = "assetCheck")]
        public Link AssetCheck { get; set; }
    }

    [DataContract]
    public class AssetCheckAssetLinks
    {
        [DataMember(Name = "self")]
        public Link Self { get; set; }

        [DataMember(Name = "assetCheck")]
        public Link AssetCheck { get; set; }

        [DataMember(Name = "object")]
        public Link Object { get; set; }
    }

    [DataContract]
    public class AssetCheckLinks
    {
        [DataMember(Name = "self")]
        public Link Self { get; set; }

        [DataMember(Name = "assets")]
        public Link Assets { get; set; }
    }
}
