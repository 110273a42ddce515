namespace Mimerex.API.AM
{
    /// <summary>
    /// Behaviours of object relation (link) types, NodeRelationType.NodeRelationTypeBehaviorId.
    /// </summary>
    public enum ObjectRelationBehavior
    {
        /// <summary>
        /// Links the system records on its own; the REST API refuses to create them by hand.
        /// </summary>
        Worklog = 2,
    }
}
