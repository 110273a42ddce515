namespace Mimerex.API.AM
{
    /// <summary>
    /// Behaviours of object relation (link) types, NodeRelationType.NodeRelationTypeBehaviorId.
    /// </summary>
    public enum ObjectRelationBehavior
    {
        /// <summary>
        /// A link type an administrator made, which may be deleted; no row names it: a guess that
        /// collides with none.
        /// </summary>
        StandardRelationship = 1,
        /// <summary>
        /// Links the system records on its own; the REST API refuses to create them by hand.
        /// </summary>
        Worklog = 2,
    }
}
