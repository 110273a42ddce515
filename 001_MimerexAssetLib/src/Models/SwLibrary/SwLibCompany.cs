/*
 * Company record in the software library with a name, contact details, role flags and a
 * description, built either empty or read from an ArchiveStream.
 */
using Mimerex.Asset.Lib.Utils;

namespace Mimerex.Asset.Lib.Models.SwLibrary
{
    public class SwLibCompany : SwLibBase
    {
        public string Name { get; set; } = "";
        public string? Address1 { get; set; }
        public string? Address2 { get; set; }
        public string? City { get; set; }
        public string? Zip { get; set; }
        public string? State { get; set; }
        public string? Web { get; set; }
        public string? Phone { get; set; }
        public bool IsProducer { get; set; } = false;
        public bool IsReseller { get; set; } = false;
        public bool IsPrint { get; set; } = false;
        public string? Description { get; set; }

        /// <summary>
        /// All reading is handed to ArchiveStream.ReadClassObject with this instance as target; the
        /// parameterless constructor keeps the defaults, such as the empty Name.
        /// </summary>
        public SwLibCompany(ArchiveStream ar)
        {
            ar.ReadClassObject(this);
        }

        public SwLibCompany()
        {

        }
    }
}
