/*
 * Maps one software library product both to DataContract names for JSON and to a binary record of
 * the library archive. The ArchiveStream constructor fills the product through ReadClassObject,
 * and WriteToArchive emits a type byte, then the SwLibBase fields, then the product's own fields
 * in a fixed order.
 */
using Mimerex.API.Utils;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Mimerex.API.AM.Model.SwLibrary
{
    /// <summary>
    /// A product of the software library (tblProduct), read by GetProducts and written to the
    /// library file. SAM type, state and CPE travel in JSON only, like the company's CPE.
    /// </summary>
    [DataContract]
    public class SwLibProduct : SwLibBase
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "version")]
        public string Version { get; set; }
        [DataMember(Name = "edition")]
        public string Edition { get; set; }
        [DataMember(Name = "platform")]
        public string Platform { get; set; }
        [DataMember(Name = "langId")]
        public int? LangId { get; set; }
        [DataMember(Name = "producerCompanyUid")]
        public int? ProducerCompanyUid { get; set; }
        [DataMember(Name = "typeId")]
        public int? TypeId { get; set; }
        [DataMember(Name = "categoryId")]
        public int? CategoryId { get; set; }
        [DataMember(Name = "description")]
        public string Description { get; set; }
        [DataMember(Name = "samTypeId")]
        public int SamTypeId { get; set; }
        [DataMember(Name = "stateId")]
        public int StateId { get; set; }
        /// <summary>
        /// System.Text.Json does not read DataMember names, so this attribute is what gives the CPE
        /// its "cpe" key there.
        /// </summary>
        [DataMember(Name = "cpe")]
        [JsonPropertyName("cpe")]
        public string ProductCpe { get; set; }

        /// <summary>
        /// Lets serializers and callers create an empty product and set the properties afterwards.
        /// </summary>
        public SwLibProduct()
        {
        }

        public SwLibProduct(ArchiveStream ar)
        {
            ar.ReadClassObject(this);
        }

        public override void WriteToArchive(ArchiveStream archiveStream)
        {
            archiveStream.WriteByte(2); //ID_CLASS_PRODUCT
            // The writes pass no field names, so their order is the record layout; reordering,
            // adding or removing a write changes the library file format.
            base.WriteToArchive(archiveStream);
            archiveStream.Write(Name);
            archiveStream.Write(Version);
            archiveStream.Write(Edition);
            archiveStream.Write(Platform);
            archiveStream.Write(LangId);
            archiveStream.Write(ProducerCompanyUid);
            archiveStream.Write(TypeId);
            archiveStream.Write(CategoryId);
            archiveStream.Write(Description);
        }
    }
}
