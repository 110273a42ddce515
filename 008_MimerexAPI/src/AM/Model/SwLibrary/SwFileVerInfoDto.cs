/*
 * Holds the version-resource details of one file as a record: twelve string fields and five
 * nullable integers for language and major/minor version numbers. The constructor copies each
 * positional argument into an init-only property, and Deconstruct hands them back in the same
 * order. Being a record, two instances compare equal when all of these property values are equal,
 * and a with-expression can copy one while changing selected fields.
 */
namespace Mimerex.API.AM.Model.SwLibrary
{
    /// <summary>
    /// Obsahuje informace pro FileVersionInfo
    /// </summary>
    public record SwFileVerInfoDto
    {
        /// <summary>
        /// Arguments are stored exactly as given, with no null check or validation, so any string
        /// may be null and each int? keeps null when a value is absent. The parameter order must
        /// stay in step with Deconstruct; a new field belongs in the same position in both.
        /// </summary>
        public SwFileVerInfoDto(string Comments, string CompanyName, string FileDescription, string FileVersion, string InternalName, string LegalCopyright, string LegalTrademarks, string OriginalFilename, string PrivateBuild, string ProductName, string ProductVersion, string SpecialBuild, int? Language, int? FileVersionMajor, int? FileVersionMinor, int? ProductVersionMajor, int? ProductVersionMinor)
        {
            this.Comments = Comments;
            this.CompanyName = CompanyName;
            this.FileDescription = FileDescription;
            this.FileVersion = FileVersion;
            this.InternalName = InternalName;
            this.LegalCopyright = LegalCopyright;
            this.LegalTrademarks = LegalTrademarks;
            this.OriginalFilename = OriginalFilename;
            this.PrivateBuild = PrivateBuild;
            this.ProductName = ProductName;
            this.ProductVersion = ProductVersion;
            this.SpecialBuild = SpecialBuild;
            this.Language = Language;
            this.FileVersionMajor = FileVersionMajor;
            this.FileVersionMinor = FileVersionMinor;
            this.ProductVersionMajor = ProductVersionMajor;
            this.ProductVersionMinor = ProductVersionMinor;
        }

        /// <summary>
        /// Init-only setters allow assignment in the constructor, an object initializer or a
        /// with-expression, but not after construction.
        /// </summary>
        public string Comments { get; init; }

        public string CompanyName { get; init; }

        public string FileDescription { get; init; }

        public string FileVersion { get; init; }

        public string InternalName { get; init; }

        public string LegalCopyright { get; init; }

        public string LegalTrademarks { get; init; }

        public string OriginalFilename { get; init; }

        public string PrivateBuild { get; init; }

        public string ProductName { get; init; }

        public string ProductVersion { get; init; }

        public string SpecialBuild { get; init; }

        public int? Language { get; init; }

        /// <summary>
        /// The major/minor numbers are kept separately from the FileVersion and ProductVersion
        /// strings, and nothing here checks that the two forms agree.
        /// </summary>
        public int? FileVersionMajor { get; init; }

        public int? FileVersionMinor { get; init; }

        public int? ProductVersionMajor { get; init; }

        public int? ProductVersionMinor { get; init; }

        /// <summary>
        /// Enables positional deconstruction, such as var (comments, company, _, ...) = dto, which
        /// must supply all seventeen targets in this order; discards can skip unwanted ones.
        /// </summary>
        public void Deconstruct(out string Comments, out string CompanyName, out string FileDescription, out string FileVersion, out string InternalName, out string LegalCopyright, out string LegalTrademarks, out string OriginalFilename, out string PrivateBuild, out string ProductName, out string ProductVersion, out string SpecialBuild, out int? Language, out int? FileVersionMajor, out int? FileVersionMinor, out int? ProductVersionMajor, out int? ProductVersionMinor)
        {
            Comments = this.Comments;
            CompanyName = this.CompanyName;
            FileDescription = this.FileDescription;
            FileVersion = this.FileVersion;
            InternalName = this.InternalName;
            LegalCopyright = this.LegalCopyright;
            LegalTrademarks = this.LegalTrademarks;
            OriginalFilename = this.OriginalFilename;
            PrivateBuild = this.PrivateBuild;
            ProductName = this.ProductName;
            ProductVersion = this.ProductVersion;
            SpecialBuild = this.SpecialBuild;
            Language = this.Language;
            FileVersionMajor = this.FileVersionMajor;
            FileVersionMinor = this.FileVersionMinor;
            ProductVersionMajor = this.ProductVersionMajor;
            ProductVersionMinor = this.ProductVersionMinor;
        }
    }
}
