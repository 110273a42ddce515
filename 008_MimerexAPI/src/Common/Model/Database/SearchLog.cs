/*
 * One logged search of a person at a time. There is no key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.SearchLog")]
    public partial class SearchLog
    {
        /// <summary>
        /// _Query maps to a column of exactly that name.
        /// </summary>
        public virtual string _Query { get; set; }

        public virtual int PersonId { get; set; }

        public virtual DateTime TimeStamp { get; set; }
    }
}
