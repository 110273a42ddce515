/*
 * Holds a dbo.tblDict row made of a generated intDictId key and its text.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblDict")]
    public partial class tblDict
    {
        [Key]
        public virtual int intDictId { get; set; }

        public virtual string txtText { get; set; }
    }
}
