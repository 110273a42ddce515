/*
 * Maps a dbo.tblRegValue row for Dapper.Contrib: a txtPath, txtName and txtValue text tied to an
 * lintDetectId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblRegValue")]
    public partial class tblRegValue
    {
        public virtual int lintDetectId { get; set; }

        public virtual string txtPath { get; set; }

        public virtual string txtName { get; set; }

        public virtual string txtValue { get; set; }
    }
}
