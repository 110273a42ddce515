/*
 * Carries a product pack id and a product id under data-contract names, and writes them to an
 * archive stream. One constructor fills the object by reading an archive, and the other leaves it
 * empty.
 */
using System.Runtime.Serialization;

namespace Mimerex.API.AM.Model.SwLibrary
{
    [DataContract]
    public class SwLibProductPack : SwLibBase
    {
        [DataMember(Name = "productPackUid")]
        public int ProductPackUid { get; set; }

        [DataMember(Name = "productUid")]
        public int ProductUid { get; set; }

        public SwLibProductPack(Utils.ArchiveStream ar)
            : base() => ar.ReadClassObject(this);

        public SwLibProductPack()
        { }

        public override void WriteToArchive(Mimerex.API.Utils.ArchiveStream archiveStream)
        {
            // A leading byte of 3 precedes the base data, and readers must follow this exact
            // order.
            archiveStream.WriteByte(3);
            base.WriteToArchive(archiveStream);
            archiveStream.Write((int?)ProductPackUid);
            archiveStream.Write((int?)ProductUid);
        }
    }
}
