namespace Mimerex.WebApp.Models.Processes
{
    /// <summary>
    /// The relation type a process state's related-request rule links by default: the same
    /// type 2 that RelatedTicketRuleModel gives a new rule.
    /// </summary>
    public static class TicketRelationSourceType
    {
        public const int FromProcessStates = 2;
    }

    /// <summary>
    /// The side of that relation type (GetCompositeId's side): 2, as RelatedTicketRuleModel gives a new rule.
    /// </summary>
    public enum ProcessStateRelationType
    {
        CreateNewRequest = 2
    }
}
