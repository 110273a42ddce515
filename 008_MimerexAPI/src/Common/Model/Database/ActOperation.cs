/*
 * Maps dbo.ActOperation through Dapper.Contrib and holds the ActOperationId enum. Each member has
 * an explicit number, so reordering the members changes no value.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ActOperation")]
    public partial class ActOperation
    {
        /// <summary>
        /// The numbers 1 to 12 are those of Mimerex.Hd.ActOperation.
        /// </summary>
        public enum ActOperationId
        {
            ChangeStatus = 1,
            AssignedToSolver = 2,
            Resolved = 3,
            Reopened = 4,
            DeadlineChange = 5,
            DeadlineSet = 6,
            DeadlineCancelled = 7,
            SlaChanged = 8,
            ReturnedToOperator = 9,
            MovedToService = 10,
            Closed = 11,
            MergeRequests = 12,
            /// <summary>
            /// 13 and 14 go past the range of 1 to 12 that the summary ties to the other enum.
            /// </summary>
            ApprovalEnter = 13,
            TransitToStatusFields = 14
        }
    }
}
