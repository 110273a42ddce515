/*
 * Software library record pairing a ProductPackUid with a ProductUid on top of SwLibBase, built
 * either empty or read from an ArchiveStream.
 */
using Mimerex.Asset.Lib.Utils;

namespace Mimerex.Asset.Lib.Models.SwLibrary
{
    public class SwLibProductPack : SwLibBase
    {
        public int ProductPackUid { get; set; }
        public int ProductUid { get; set; }

        public SwLibProductPack(ArchiveStream ar)
        {
            ar.ReadClassObject(this);
        }

        public SwLibProductPack()
        {

        }
    }
}
