/*
 * Tests the handover reminder rules and the handover mail against the shared settings database.
 * One test saves a rule and reads all rules back keyed by id. The other seeds a user node with a
 * mail address, two persons sharing that address and a handover document, then builds the message
 * for that document.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM;
using Xunit;
using RuleType = Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType;

namespace Mimerex.WebApp.AmSettings.Tests;

/// <summary>
/// The electronic handover settings save each reminder rule under its rule id, and the handover
/// mail and the reminders read the rules back by that id; the handover mail finds its receiver.
/// </summary>
[Collection(nameof(AmSettingsDatabase))]
public class HandoverAlertRulesTests
{
    readonly AmSettingsDatabase database;

    public HandoverAlertRulesTests(AmSettingsDatabase database)
    {
        this.database = database;
        database.Use();
    }

    [Fact]
    public void SavedTeamRule_IsReadBackUnderItsIdWithItsRole_OtherRulesUntouched()
    {
        // Activates the rule with 3 days and role 12. The assertions read it back by id and check
        // that the Receiver rule stayed inactive with no role.
        TransferConfirmAlertRule.UpdateRule(RuleType.Notification, true, 3, 12);

        var rules = TransferConfirmAlertRule.GetAllRules().ToDictionary(r => r.id);

        Assert.Equal((true, 3, 12), (rules[(int)RuleType.OnTransferUserTeamMember].Active, rules[4].AlertAfterDays, rules[4].AlertRoleId));
        Assert.False(rules[(int)RuleType.Receiver].Active);
        Assert.Null(rules[(int)RuleType.Receiver].AlertRoleId);
    }

    [Fact]
    public void HandoverMessage_ToAUserWithTwoPersonsOfOneEmail_IsBuiltForOneOfThem()
    {
        int docId;
        using (var connection = new SqlConnection(database.ConnectionString))
        {
            // The two persons share the address but have different locales. The message must still
            // be built, carrying the address and the document's IdNumber.
            docId = connection.ExecuteScalar<int>(@"
INSERT dbo.tblNode (lintClassId, txtName) VALUES (7, N'Jane Roe');
DECLARE @user int = SCOPE_IDENTITY();
INSERT dbo.NodeCust (NodeId, Email) VALUES (@user, N'jane.roe@example.com');
INSERT dbo.tPerson (sPerson, sPersonEmail, iPersonLocaleId, dPersonCreated) VALUES (N'Jane Roe', N'jane.roe@example.com', 1033, GETUTCDATE()), (N'Jane Roe (old)', N'jane.roe@example.com', 1029, GETUTCDATE());
INSERT dbo.tblDocument (lintDocumentKindId, TransferConfirmTypeId, lintDestNodeId, IdNumber) VALUES (2, 2, @user, N'T-1');
DECLARE @doc int = SCOPE_IDENTITY();
INSERT dbo.tDocument (AMDocumentId, sDocument) VALUES (@doc, N'T-1.pdf');
SELECT @doc");
        }

        var message = new ElectronicHandoverRepository().MessageToSend(docId);

        Assert.Equal(("jane.roe@example.com", "T-1"), (message.PersonEmail, message.Id));
    }
}
