/*
 * A received mail stored as EML bytes, with its Created time. There is no key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ReceivedMessage")]
    public partial class ReceivedMessage
    {
        public virtual DateTime Created { get; set; }

        public virtual byte[] EmlMail { get; set; }
    }
}
