using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblHistory")]
    public partial class tblHistory
    {
        /// <summary>
        /// intFlags: the kind of operation recorded.
        /// </summary>
        public enum HistoryFlags
        {
            MoveTo = 768
        }
    }
}
