/*
 * Holds a dbo.tblInstHist row made of the generated intInstHistId key and a nullable install date.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblInstHist")]
    public partial class tblInstHist
    {
        [Key]
        public virtual int intInstHistId { get; set; }

        public virtual DateTime? dteInstalled { get; set; }
    }
}
