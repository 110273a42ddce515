/*
 * Holds a dbo.tblDetFile row. None of its properties carries [Key], so Dapper.Contrib's Insert
 * writes every one of them, lintDetectId and lintFileId included, as ordinary columns.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblDetFile")]
    public partial class tblDetFile
    {
        public virtual DateTime? dteAccessed { get; set; }

        public virtual DateTime? dteCreated { get; set; }

        public virtual DateTime? dteModified { get; set; }

        public virtual int intAttribs { get; set; }

        public virtual DateTime? LastRun { get; set; }

        public virtual int lintDetectId { get; set; }

        public virtual int lintFileId { get; set; }

        public virtual int RunCount { get; set; }

        public virtual string txtFolderPath { get; set; }
    }
}
