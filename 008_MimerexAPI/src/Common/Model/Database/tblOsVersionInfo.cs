/*
 * Holds a dbo.tblOsVersionInfo row for Dapper.Contrib. Every property except lintDetectId is
 * nullable, so a missing version part is stored as NULL rather than 0. No property is a [Key], so
 * Insert writes all ten columns.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblOsVersionInfo")]
    public partial class tblOsVersionInfo
    {
        public virtual int lintDetectId { get; set; }

        public virtual int? intMajorVersion { get; set; }

        public virtual int? intMinorVersion { get; set; }

        public virtual int? intBuildNumber { get; set; }

        public virtual int? intPlatformId { get; set; }

        public virtual string txtCSDVersion { get; set; }

        public virtual int? intServicePackMajor { get; set; }

        public virtual int? intServicePackMinor { get; set; }

        public virtual int? intSuiteMask { get; set; }

        public virtual int? intProductType { get; set; }
    }
}
