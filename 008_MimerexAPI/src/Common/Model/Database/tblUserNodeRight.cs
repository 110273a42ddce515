/*
 * Maps a dbo.tblUserNodeRight row: nullable flag columns with the lintClassId, lintNodeId,
 * liPersonId and liRoleId columns.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblUserNodeRight")]
    public partial class tblUserNodeRight
    {
        public virtual bool? bolDelete { get; set; }

        public virtual bool? bolMove { get; set; }

        public virtual bool? bolRead { get; set; }

        public virtual bool? bolRecursive { get; set; }

        public virtual bool? bolWrite { get; set; }

        public virtual bool? CreateObj { get; set; }

        /// <summary>
        /// With [Key], Dapper.Contrib treats this as a database-generated id: Insert leaves it out,
        /// and Get, Update and Delete find the row by it.
        /// </summary>
        [Key]
        public virtual int? intUserNodeRightId { get; set; }

        public virtual int? lintClassId { get; set; }

        public virtual int? lintNodeId { get; set; }

        public virtual int? liPersonId { get; set; }

        public virtual int? liRoleId { get; set; }
    }
}
