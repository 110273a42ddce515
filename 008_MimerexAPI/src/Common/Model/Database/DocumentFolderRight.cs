/*
 * Maps dbo.DocumentFolderRight, the rights on one document folder for a person or a role; both ids
 * are nullable.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.DocumentFolderRight")]
    public partial class DocumentFolderRight
    {
        /// <summary>
        /// The three rights are nullable, so a row can leave a right unset instead of granting or
        /// denying it.
        /// </summary>
        public virtual bool? CanDelete { get; set; }

        public virtual bool? CanModify { get; set; }

        public virtual bool? CanRead { get; set; }

        public virtual int DocumentFolderId { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual int? PersonId { get; set; }

        public virtual int? RoleId { get; set; }
    }
}
