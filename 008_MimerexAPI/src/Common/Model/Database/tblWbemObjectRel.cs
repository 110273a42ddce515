/*
 * Maps a dbo.tblWbemObjectRel row pairing lintWbemObjectId1 with lintWbemObjectId2; neither is
 * marked [Key].
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblWbemObjectRel")]
    public partial class tblWbemObjectRel
    {
        public virtual int lintWbemObjectId1 { get; set; }

        public virtual int lintWbemObjectId2 { get; set; }
    }
}
