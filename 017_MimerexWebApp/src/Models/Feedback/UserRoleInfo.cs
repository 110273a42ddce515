namespace Mimerex.WebApp.Models.Feedback;

/// <summary>
/// What a feedback form's audience rules test of a person: requester or solver, and the behaviour
/// ids of the roles the person holds.
/// </summary>
public class UserRoleInfo
{
    public bool IsRequester { get; set; }

    public bool IsSolverOnAnySection { get; set; }

    public List<int> RoleBehaviorIds { get; set; } = new List<int>();
}
