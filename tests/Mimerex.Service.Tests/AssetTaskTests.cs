using Xunit;

namespace Mimerex.Service.Tests;

/// <summary>
/// The asset management and software asset tasks, each resolved from the service's provider and
/// its action called as the planner would once the module is activated, on a fresh database.
/// </summary>
public class AssetTaskTests() : ServiceDatabase("serviceassets")
{
    [Fact]
    public async Task SetDiscontinuedProductStateTask_RetiresAProductWhoseRetirementDateHasCome()
    {
        // ProductStateId 2: approved; one to be retired since yesterday, one next month.
        int due = Scalar("INSERT dbo.tblProduct (ProductStateId, ProductRejectedFrom) VALUES (2, DATEADD(day, -1, GETUTCDATE())); SELECT SCOPE_IDENTITY()");
        int later = Scalar("INSERT dbo.tblProduct (ProductStateId, ProductRejectedFrom) VALUES (2, DATEADD(month, 1, GETUTCDATE())); SELECT SCOPE_IDENTITY()");
        int system = Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1");

        await Run("SetDiscontinuedProductStateTask");

        Assert.True(Scalar("SELECT ProductStateId FROM dbo.tblProduct WHERE intProductId = @due", new { due }) == 5, Logged);
        Assert.Equal(system, Scalar("SELECT ProductStateModifiedPersonId FROM dbo.tblProduct WHERE intProductId = @due", new { due }));
        Assert.Equal(2, Scalar("SELECT ProductStateId FROM dbo.tblProduct WHERE intProductId = @later", new { later }));
    }

    int Node(string name, int classId, int? parentId = null)
    {
        int id = Scalar("INSERT dbo.tblNode (lintClassId, txtName, lintParentId, IsActive) VALUES (@classId, @name, @parentId, 1); SELECT SCOPE_IDENTITY()", new { classId, name, parentId });
        Execute("INSERT dbo.NodeCust (NodeId) VALUES (@id); EXEC dbo.spRefreshNodeParent @id; EXEC dbo.spRefreshNodePath @id", new { id });
        return id;
    }

    [Fact]
    public async Task AutomaticObjectSortingAllObjectsTask_ARuleMovesAnObjectToItsTarget()
    {
        // Class 1: computers, class 42: locations.
        int office = Node("Office", 42);
        int store = Node("Store", 42);
        int computer = Node("PC-Jana", 1, office);
        int rule = Scalar("INSERT dbo.ObjectRule (Name, Condition, ToObjectId, IsEnabled, [Order]) VALUES (N'Computers to the store', N'', @store, 1, 1); SELECT SCOPE_IDENTITY()", new { store });
        Execute("INSERT dbo.ObjectRuleMapping (ObjectRuleId, FromAllObjects, ObjectsOfTypeId) VALUES (@rule, 1, 1)", new { rule });

        await Run("AutomaticObjectSortingAllObjectsTask");

        Assert.True(Scalar("SELECT lintParentId FROM dbo.tblNode WHERE intNodeId = @computer", new { computer }) == store, Logged);
        // One audit row, naming where the object came from.
        Assert.Equal(office, Scalar("SELECT FromNodeId FROM dbo.ObjectRuleLog WHERE NodeId = @computer AND ObjectRuleId = @rule", new { computer, rule }));
        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM dbo.tblNode WHERE intNodeId = @office AND lintParentId IS NOT NULL", new { office }));
    }

    [Fact]
    public async Task HandoverProtocolsNotificationsTask_RemindsTheRecipientOfAnUnsignedProtocol()
    {
        Execute("INSERT dbo.tSmtp (sSmtpAddress, nSmtpPort, bSmtpSsl, SendEmailMethodTypeId) VALUES (N'127.0.0.1', N'25', 0, 3)");
        Execute("INSERT dbo.tProperty (sProperty, sPropertyValue) VALUES (N'Mimerex.StandardSenderAddress', N'assets@example.test')");
        // Rule 2 reminds the person who received the assets one day after the protocol was issued.
        Execute("UPDATE dbo.TransferConfirmAlertRule SET Active = 1, AlertAfterDays = 1 WHERE id = 2");
        Execute("INSERT dbo.tEmailTemplate (mSubject, mTextBody, bActive, TransferConfirmAlertRuleId) VALUES (N'Please sign the handover protocol', N'The protocol waits for your signature.', 1, 2)");
        Person("Eva Mala", "eva@example.test");
        // The person's asset user (class 7), matched by e-mail.
        int user = Node("Eva Mala", 7);
        Execute("UPDATE dbo.NodeCust SET Email = N'eva@example.test' WHERE NodeId = @user", new { user });
        // A handover protocol (document kind 2, confirmed by signature) issued two days ago, unsigned.
        int protocol = Scalar(@"INSERT dbo.tblDocument (lintDocumentKindId, TransferConfirmTypeId, lintDestNodeId, IssuedDate)
            VALUES (2, 2, @user, DATEADD(day, -2, GETUTCDATE())); SELECT SCOPE_IDENTITY()", new { user });
        Execute("INSERT dbo.tDocument (AMDocumentId, sDocument) VALUES (@protocol, N'Handover 1')", new { protocol });

        await Run("HandoverProtocolsNotificationsTask");

        Assert.True(Scalar("SELECT COUNT(*) FROM dbo.TransferConfirmAlert WHERE DocumentId = @protocol AND RuleId = 2", new { protocol }) == 1, Logged);
        var mail = new Rebex.Mail.MailMessage();
        mail.Load((byte[])Value("SELECT EmlMail FROM dbo.MailMessage")!);
        Assert.Equal("eva@example.test", mail.To[0].Address);
        Assert.Equal("Please sign the handover protocol", mail.Subject);
    }
}
