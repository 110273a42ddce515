/*
 * Software library record for a file image, holding descriptive strings, version parts, language
 * and code page values on top of SwLibBase. It is built either empty or read from an
 * ArchiveStream, and ProductUid carries a product UID.
 */
using Mimerex.Asset.Lib.Utils;

namespace Mimerex.Asset.Lib.Models.SwLibrary
{
    public class SwLibFileImage : SwLibBase
    {
        public string? Name { get; set; }
        /// <summary>
        /// Size, the version parts, LanguageLcid and Codepage are nullable but start at 0, while
        /// Order starts at null.
        /// </summary>
        public int? Size { get; set; } = 0;
        public string? Ext { get; set; }
        public string? Comments { get; set; }
        public string? CompanyName { get; set; }
        public string? FileDesc { get; set; }
        public string? FileVersion { get; set; }
        public string? InternalName { get; set; }
        public string? LegalCopyright { get; set; }
        public string? LegalTrademark { get; set; }
        public string? OriginalFilename { get; set; }
        public string? ProductName { get; set; }
        public string? ProductVersion { get; set; }
        public string? PrivateBuild { get; set; }
        public string? SpecialBuild { get; set; }
        public int? FileVerMsLo { get; set; } = 0;
        public int? FileVerMsHi { get; set; } = 0;
        public int? FileVerLsLo { get; set; } = 0;
        public int? FileVerLsHi { get; set; } = 0;
        public int? ProductVerMsLo { get; set; } = 0;
        public int? ProductVerMsHi { get; set; } = 0;
        public int? ProductVerLsLo { get; set; } = 0;
        public int? ProductVerLsHi { get; set; } = 0;
        public bool IsKeyRule { get; set; } = false;
        public int? LanguageLcid { get; set; } = 0;
        public int? Codepage { get; set; } = 0;
        public int? Order { get; set; }
        /// <summary>
        /// ProductUid is a plain int and defaults to 0, unlike the nullable members above.
        /// </summary>
        public int ProductUid { get; set; }

        /// <summary>
        /// Reading is handed entirely to ArchiveStream.ReadClassObject with this instance as
        /// target.
        /// </summary>
        public SwLibFileImage(ArchiveStream ar)
        {
            ar.ReadClassObject(this);
        }

        public SwLibFileImage()
        {

        }
    }
}
