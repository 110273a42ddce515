/*
 * Maps dbo.FormScriptExtension: a piece of JavaScript tied to an optional section and an optional
 * status, keyed by identity id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.FormScriptExtension")]
    public partial class FormScriptExtension
    {
        [Key]
        public virtual int id { get; set; }

        public virtual string Javascript { get; set; }

        public virtual int? SectionId { get; set; }

        public virtual int? StatusId { get; set; }
    }
}
