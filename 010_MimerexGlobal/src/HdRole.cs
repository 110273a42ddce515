/*
 * Role codes; Operator and Approver are aliases equal to Operators (9) and Approbators (13).
 */
namespace Mimerex.Global
{
    public enum HdRole
    {
        None,
        Operators = 9,
        Operator = Operators,
        Managers = 10,
        Solver = 11,
        Applicant = 12,
        Approbators = 13,
        Approver = Approbators,
        Other = 29,
        SolverGroup = 99
    }
}
