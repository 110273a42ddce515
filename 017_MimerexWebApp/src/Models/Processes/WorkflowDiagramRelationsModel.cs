namespace Mimerex.WebApp.Models.Processes
{
    /// <summary>
    /// One transition edge of the workflow diagram between two states.
    /// </summary>
    public class WorkflowDiagramRelationsModel
    {
        public string TicketState { get; set; }
        public int BeginTicketStateId { get; set; }
        public int EndTicketStateId { get; set; }
        public int Order { get; set; }
        public RelationsType RelationType { get; set; }

        /// <summary>
        /// True for the outcome edges that leave an approval state.
        /// </summary>
        public bool IsApproval()
        {
            return RelationType == RelationsType.Approved ||
                   RelationType == RelationsType.Canceled ||
                   RelationType == RelationsType.Expired ||
                   RelationType == RelationsType.Rejected;
        }

        public enum RelationsType
        {
            Normal,
            Rejected,
            Approved,
            Canceled,
            Expired,
            ToALL,
            HappyPath, // for display purposes only - to which state is transferred by happy path
            AutoClose // for display purposes only - to which state is transferred when solution is closed
        }

        public enum StateType
        {
            NewOrClose,
            Common,
            Uncommon
        }

        public override string ToString()
        {
            return $"State: {TicketState}, BeginTicketStateId: {BeginTicketStateId}, EndTicketStateId: {EndTicketStateId}, Order: {Order};";
        }
    }
}
