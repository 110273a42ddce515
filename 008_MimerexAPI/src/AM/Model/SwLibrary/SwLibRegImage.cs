/*
 * Holds one registry recognition rule of the software library in the same two forms as the
 * product: DataContract names for JSON, and a binary record of the library archive. That record is
 * read by the ArchiveStream constructor through ReadClassObject and written by WriteToArchive
 * after its type byte and the SwLibBase fields.
 */
using Mimerex.API.Utils;
using System.Runtime.Serialization;

namespace Mimerex.API.AM.Model.SwLibrary
{
    /// <summary>
    /// A registry (uninstall entry) rule of the software library (tblRegImage) that recognizes the
    /// product with ProductUid.
    /// </summary>
    [DataContract]
    public class SwLibRegImage : SwLibBase
    {
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }
        [DataMember(Name = "displayVersion")]
        public string DisplayVersion { get; set; }
        [DataMember(Name = "versionMajorLo")]
        public int? VersionMajorLo { get; set; }
        [DataMember(Name = "versionMinorLo")]
        public int? VersionMinorLo { get; set; }
        [DataMember(Name = "versionMajorHi")]
        public int? VersionMajorHi { get; set; }
        [DataMember(Name = "versionMinorHi")]
        public int? VersionMinorHi { get; set; }
        [DataMember(Name = "languageLcid")]
        public int? LanguageLcid { get; set; }
        [DataMember(Name = "publisher")]
        public string Publisher { get; set; }
        [DataMember(Name = "comments")]
        public string Comments { get; set; }
        [DataMember(Name = "path")]
        public string Path { get; set; }
        [DataMember(Name = "isKeyRule")]
        public bool IsKeyRule { get; set; }
        [DataMember(Name = "order")]
        public int? Order { get; set; }
        [DataMember(Name = "productUid")]
        public int ProductUid { get; set; }

        /// <summary>
        /// Creates an empty rule for serializers and for code that fills the properties itself.
        /// </summary>
        public SwLibRegImage()
        {
        }

        public SwLibRegImage(ArchiveStream ar)
        {
            ar.ReadClassObject(this);
        }

        public override void WriteToArchive(ArchiveStream archiveStream)
        {
            archiveStream.WriteByte(4); //ID_CLASS_REG_IMAGE
            base.WriteToArchive(archiveStream);
            // Fields follow the base record in declaration order with no names attached, so this
            // order is the record layout and a change here changes the file format.
            archiveStream.Write(DisplayName);
            archiveStream.Write(DisplayVersion);
            archiveStream.Write(VersionMajorLo);
            archiveStream.Write(VersionMinorLo);
            archiveStream.Write(VersionMajorHi);
            archiveStream.Write(VersionMinorHi);
            archiveStream.Write(LanguageLcid);
            archiveStream.Write(Publisher);
            archiveStream.Write(Comments);
            archiveStream.Write(Path);
            // Every declared property is written, the key-rule flag and the order included, and
            // ProductUid goes last to link the rule to its product.
            archiveStream.Write(IsKeyRule);
            archiveStream.Write(Order);
            archiveStream.Write(ProductUid);
        }
    }
}
