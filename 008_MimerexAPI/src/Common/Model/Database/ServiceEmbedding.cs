/*
 * Maps the generated key Id and an int PresentFlag.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ServiceEmbedding")]
    public partial class ServiceEmbedding
    {
        [Key]
        public virtual int Id { get; set; }

        public virtual int PresentFlag { get; set; }
    }
}
