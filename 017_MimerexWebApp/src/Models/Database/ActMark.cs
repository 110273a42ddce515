/*
 * Maps dbo.ActMark rows for Dapper.Contrib; the enum names two byte ids.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.ActMark")]
    public class ActMark
    {
        public enum ActMarkId
        {
            Important = 1,
            RequestSolution = 2
        };

        [Key]
        public virtual byte id { get; set; }

        public virtual string Name { get; set; }
    }
}
