using Mimerex.WebApp.Models.Database;
using Xunit;
using RuleType = Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType;

namespace Mimerex.WebApp.AmSettings.Tests;

/// <summary>
/// The electronic handover settings save each reminder rule under its rule id, and the handover
/// mail and the reminders read the rules back by that id.
/// </summary>
[Collection(nameof(AmSettingsDatabase))]
public class HandoverAlertRulesTests
{
    public HandoverAlertRulesTests(AmSettingsDatabase database) => database.Use();

    [Fact]
    public void SavedTeamRule_IsReadBackUnderItsIdWithItsRole_OtherRulesUntouched()
    {
        TransferConfirmAlertRule.UpdateRule(RuleType.Notification, true, 3, 12);

        var rules = TransferConfirmAlertRule.GetAllRules().ToDictionary(r => r.id);

        Assert.Equal((true, 3, 12), (rules[(int)RuleType.OnTransferUserTeamMember].Active, rules[4].AlertAfterDays, rules[4].AlertRoleId));
        Assert.False(rules[(int)RuleType.Receiver].Active);
        Assert.Null(rules[(int)RuleType.Receiver].AlertRoleId);
    }
}
