using Mimerex.Global;

namespace Mimerex.API.SD.Repository
{
    /// <summary>
    /// The system role strings an SLA alert rule is addressed to (tSlaAlertRule.liToRoleStringId):
    /// their string ids are the HdRole codes. Only SlaAlertRuleRepository names it, as
    /// <c>String.eSystemRole</c>; no file of this namespace uses System.String by that name.
    /// </summary>
    internal static class String
    {
        public static class eSystemRole
        {
            public const int SYSROLE_REQUESTER_OPERATOR = (int)HdRole.Operators;
            public const int SYSROLE_REQUESTER_MANAGER = (int)HdRole.Managers;
            public const int SYSROLE_REQUESTER_SOLVER = (int)HdRole.Solver;
            public const int SYSROLE_REQUESTER_APPLICANT = (int)HdRole.Applicant;
            public const int SYSROLE_REQUESTER_APPROVER = (int)HdRole.Approbators;
            public const int SYSROLE_REQUESTER_OTHER = (int)HdRole.Other;
            public const int SYSROLE_SOLVERGROUP = (int)HdRole.SolverGroup;
        }
    }
}
