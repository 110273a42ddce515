/*
 * A shared grid view keyed by the generated id, with its GridName.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.SharedView")]
    public partial class SharedView
    {
        public virtual string GridName { get; set; }

        [Key]
        public virtual int id { get; set; }
    }
}
