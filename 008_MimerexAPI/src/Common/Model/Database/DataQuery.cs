/*
 * Maps dbo.DataQuery: a named SQL query with its description and error message, and flags for
 * enabled, hidden and showing items in a total.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.DataQuery")]
    public partial class DataQuery
    {
        public virtual string Description { get; set; }

        public virtual string ErrorMessage { get; set; }

        public virtual bool Hidden { get; set; }

        public virtual bool IsEnabled { get; set; }

        /// <summary>
        /// Identity key: Insert omits it and fills it in afterwards.
        /// </summary>
        [Key]
        public virtual int id { get; set; }

        public virtual string Name { get; set; }

        public virtual bool ShowItemsInTotal { get; set; }

        public virtual string SqlQuery { get; set; }
    }
}
