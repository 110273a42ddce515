/*
 * Defines the library records, companies and file images on a shared base, plus the JSON document
 * that groups them with products, packs and registry images. Each record has two serial forms:
 * data-contract names for JSON and a binary archive form. In the archive form, a subclass
 * WriteToArchive writes a one-byte class tag, then calls the base method for the shared fields,
 * then writes its own fields in a fixed order. The ArchiveStream constructors pass the new object
 * to ReadClassObject to fill it.
 */
using Mimerex.API.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Mimerex.API.AM.Model.SwLibrary
{
    /// <summary>
    /// Fields shared by every library record; the DataMember names give the lowercase JSON keys.
    /// </summary>
    [DataContract]
    public class SwLibBase
    {
        [DataMember(Name = "uid")]
        public int UID { get; set; }
        [DataMember(Name = "flags")]
        public int? Flags { get; set; }
        [DataMember(Name = "timeStamp")]
        public DateTime TimeStamp { get; set; } = DateTime.MinValue;
        [DataMember(Name = "isValid")]
        public bool? IsValid { get; set; }
        /// <summary>
        /// Excluded from data-contract serialization, but still written to the archive by
        /// WriteToArchive.
        /// </summary>
        [IgnoreDataMember]
        public string CertifiedBy { get; set; }

        public SwLibBase()
        {
        }
        /// <summary>
        /// Writes the shared fields in the fixed order UID, Flags, TimeStamp, IsValid, CertifiedBy.
        /// Subclasses call this right after their class tag byte, so reordering here shifts the
        /// layout of every subclass record.
        /// </summary>
        public virtual void WriteToArchive(ArchiveStream archiveStream)
        {
            archiveStream.Write(UID);
            archiveStream.Write(Flags);
            archiveStream.Write(TimeStamp);
            // An unset IsValid is written as true, as the library import reads a null IsValid as valid.
            archiveStream.Write(IsValid ?? true);
            archiveStream.Write(CertifiedBy);
        }
    }

    /// <summary>
    /// A company record; IsProducer, IsReseller and IsPrint mark its roles and start as false.
    /// </summary>
    [DataContract]
    public class SwLibCompany : SwLibBase
    {
        [DataMember(Name = "name")]
        public string Name { get; set; } = "";
        [DataMember(Name = "address1")]
        public string Address1 { get; set; }
        [DataMember(Name = "address2")]
        public string Address2 { get; set; }
        [DataMember(Name = "city")]
        public string City { get; set; }
        [DataMember(Name = "zip")]
        public string Zip { get; set; }
        [DataMember(Name = "state")]
        public string State { get; set; }
        [DataMember(Name = "web")]
        public string Web { get; set; }
        [DataMember(Name = "phone")]
        public string Phone { get; set; }
        [DataMember(Name = "description")]
        public string Description { get; set; }
        [DataMember(Name = "isProducer")]
        public bool? IsProducer { get; set; } = false;
        [DataMember(Name = "isReseller")]
        public bool? IsReseller { get; set; } = false;
        [DataMember(Name = "isPrint")]
        public bool? IsPrint { get; set; } = false;

        /// <summary>
        /// Carries both a data-contract name and a System.Text.Json name, so both serializers use
        /// the key cpe. It is not part of the archive record.
        /// </summary>
        [DataMember(Name = "cpe")]
        [JsonPropertyName("cpe")]
        public string VendorCpe { get; set; }

        /// <summary>
        /// Hands the new object to the archive's ReadClassObject to populate it.
        /// </summary>
        public SwLibCompany(ArchiveStream ar)
        {
            ar.ReadClassObject(this);
        }

        public SwLibCompany()
        {
        }
        /// <summary>
        /// Writes the tag byte, then the base fields, then the company fields. Description is
        /// written after the three role flags rather than in declaration order, so any reader of
        /// this record must follow the written order.
        /// </summary>
        public override void WriteToArchive(ArchiveStream archiveStream)
        {
            archiveStream.WriteByte(1); //ID_CLASS_COMPANY
            base.WriteToArchive(archiveStream);
            archiveStream.Write(Name);
            archiveStream.Write(Address1);
            archiveStream.Write(Address2);
            archiveStream.Write(City);
            archiveStream.Write(Zip);
            archiveStream.Write(State);
            archiveStream.Write(Web);
            archiveStream.Write(Phone);
            // The nullable role flags are written as plain bools through .Value.
            archiveStream.Write(IsProducer.Value);
            archiveStream.Write(IsReseller.Value);
            archiveStream.Write(IsPrint.Value);
            archiveStream.Write(Description);
        }
    }

    /// <summary>
    /// A file-image record holding a file's name, extension and size, its file and product versions
    /// split into Ms/Ls Lo/Hi parts, its version-resource strings, an order and a product uid.
    /// </summary>
    [DataContract]
    public class SwLibFileImage : SwLibBase
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "ext")]
        public string Ext { get; set; }
        [DataMember(Name = "size")]
        public int? Size { get; set; }
        [DataMember(Name = "fileVerMsLo")]
        public int? FileVerMsLo { get; set; }
        [DataMember(Name = "fileVerMsHi")]
        public int? FileVerMsHi { get; set; }
        [DataMember(Name = "fileVerLsLo")]
        public int? FileVerLsLo { get; set; }
        [DataMember(Name = "fileVerLsHi")]
        public int? FileVerLsHi { get; set; }
        [DataMember(Name = "productVerMsLo")]
        public int? ProductVerMsLo { get; set; }
        [DataMember(Name = "productVerMsHi")]
        public int? ProductVerMsHi { get; set; }
        [DataMember(Name = "productVerLsLo")]
        public int? ProductVerLsLo { get; set; }
        [DataMember(Name = "productVerLsHi")]
        public int? ProductVerLsHi { get; set; }
        [DataMember(Name = "languageLcid")]
        public int? LanguageLcid { get; set; }
        [DataMember(Name = "codepage")]
        public int? Codepage { get; set; }
        [DataMember(Name = "comments")]
        public string Comments { get; set; }
        [DataMember(Name = "companyName")]
        public string CompanyName { get; set; }
        [DataMember(Name = "fileDesc")]
        public string FileDesc { get; set; }
        [DataMember(Name = "fileVersion")]
        public string FileVersion { get; set; }
        [DataMember(Name = "internalName")]
        public string InternalName { get; set; }
        [DataMember(Name = "legalCopyright")]
        public string LegalCopyright { get; set; }
        [DataMember(Name = "legalTrademark")]
        public string LegalTrademark { get; set; }
        [DataMember(Name = "originalFilename")]
        public string OriginalFilename { get; set; }
        [DataMember(Name = "productName")]
        public string ProductName { get; set; }
        [DataMember(Name = "productVersion")]
        public string ProductVersion { get; set; }
        [DataMember(Name = "privateBuild")]
        public string PrivateBuild { get; set; }
        [DataMember(Name = "specialBuild")]
        public string SpecialBuild { get; set; }
        [DataMember(Name = "isKeyRule")]
        public bool IsKeyRule { get; set; }
        [DataMember(Name = "order")]
        public int? Order { get; set; }
        [DataMember(Name = "productUid")]
        public int ProductUid { get; set; }

        /// <summary>
        /// Hands the new object to the archive's ReadClassObject to populate it.
        /// </summary>
        public SwLibFileImage(ArchiveStream ar)
        {
            ar.ReadClassObject(this);
        }

        public SwLibFileImage()
        {
        }
        /// <summary>
        /// Uses the same layout as the company record: tag byte, base fields, then every file-image
        /// field in declaration order from Name through ProductUid.
        /// </summary>
        public override void WriteToArchive(ArchiveStream archiveStream)
        {
            archiveStream.WriteByte(5); //ID_CLASS_FILE_IMAGE
            base.WriteToArchive(archiveStream);
            archiveStream.Write(Name);
            archiveStream.Write(Ext);
            archiveStream.Write(Size);
            archiveStream.Write(FileVerMsLo);
            archiveStream.Write(FileVerMsHi);
            archiveStream.Write(FileVerLsLo);
            archiveStream.Write(FileVerLsHi);
            archiveStream.Write(ProductVerMsLo);
            archiveStream.Write(ProductVerMsHi);
            archiveStream.Write(ProductVerLsLo);
            archiveStream.Write(ProductVerLsHi);
            archiveStream.Write(LanguageLcid);
            archiveStream.Write(Codepage);
            archiveStream.Write(Comments);
            archiveStream.Write(CompanyName);
            archiveStream.Write(FileDesc);
            archiveStream.Write(FileVersion);
            archiveStream.Write(InternalName);
            archiveStream.Write(LegalCopyright);
            archiveStream.Write(LegalTrademark);
            archiveStream.Write(OriginalFilename);
            archiveStream.Write(ProductName);
            archiveStream.Write(ProductVersion);
            archiveStream.Write(PrivateBuild);
            archiveStream.Write(SpecialBuild);
            archiveStream.Write(IsKeyRule);
            archiveStream.Write(Order);
            archiveStream.Write(ProductUid);
        }
    }

    /// <summary>
    /// Top-level shape of a library JSON document: format version, date, certificator and one list
    /// per record kind. The lists start empty when the model is created with new, so callers can
    /// add records without null checks.
    /// </summary>
    [DataContract]
    public class SwLibJsonModel
    {
        [DataMember(Name = "formatVersion")]
        public int FormatVersion { get; set; }
        [DataMember(Name = "date")]
        public DateTime Date { get; set; }
        [DataMember(Name = "certificator")]
        public string Certificator { get; set; }
        [DataMember(Name = "companies")]
        public List<SwLibCompany> Companies { get; set; } = new List<SwLibCompany>();
        [DataMember(Name = "products")]
        public List<SwLibProduct> Products { get; set; } = new List<SwLibProduct>();
        [DataMember(Name = "productPacks")]
        public List<SwLibProductPack> ProductPacks { get; set; } = new List<SwLibProductPack>();
        [DataMember(Name = "regImages")]
        public List<SwLibRegImage> RegImages { get; set; } = new List<SwLibRegImage>();
        [DataMember(Name = "fileImages")]
        public List<SwLibFileImage> FileImages { get; set; } = new List<SwLibFileImage>();
    }
}
