namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// Built-in roles (tRole.iRoleId) the sample data puts its groups into. No file gives their
    /// ids; these are placeholders that collide with no seeded role.
    /// </summary>
    internal enum RoleId
    {
        HdAdministrator = 1001,
        HdSolver = 1002,
        OpEditor = 1003
    }
}
