/*
 * Checks the asset management and software asset planner tasks against a database seeded by hand.
 * Tests insert rows through Scalar and Execute, then either run a task by name with Run or call a
 * tenant's service through InTenant, and last read the resulting rows or the queued e-mail back.
 * Node builds an object together with its NodeCust row and refreshed tree data, Mailing and
 * AssetAssignment set up sending, Move reproduces a move with its responsibility check, and Queued
 * parses a stored message.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.AM.Model.CsvImport;
using Mimerex.API.AM.Service.Interfaces;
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
        // Dated a month ahead, this product shows that the task leaves alone a product whose date
        // has not come yet.
        int later = Scalar("INSERT dbo.tblProduct (ProductStateId, ProductRejectedFrom) VALUES (2, DATEADD(month, 1, GETUTCDATE())); SELECT SCOPE_IDENTITY()");
        int system = Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1");

        await Run("SetDiscontinuedProductStateTask");

        // Assert.True with Logged as its message stands first in most tests, so a task that did
        // nothing fails with that text attached.
        Assert.True(Scalar("SELECT ProductStateId FROM dbo.tblProduct WHERE intProductId = @due", new { due }) == 5, Logged);
        // The task records the system person as the one who changed the state.
        Assert.Equal(system, Scalar("SELECT ProductStateModifiedPersonId FROM dbo.tblProduct WHERE intProductId = @due", new { due }));
        Assert.Equal(2, Scalar("SELECT ProductStateId FROM dbo.tblProduct WHERE intProductId = @later", new { later }));
    }

    int Node(string name, int classId, int? parentId = null)
    {
        // A null parentId leaves the object at the top of the tree.
        int id = Scalar("INSERT dbo.tblNode (lintClassId, txtName, lintParentId, IsActive) VALUES (@classId, @name, @parentId, 1); SELECT SCOPE_IDENTITY()", new { classId, name, parentId });
        // The NodeCust row has to exist before tests set its Email or other columns, and the two
        // procedures fill in the object's parent and path data.
        Execute("INSERT dbo.NodeCust (NodeId) VALUES (@id); EXEC dbo.spRefreshNodeParent @id; EXEC dbo.spRefreshNodePath @id", new { id });
        return id;
    }

    [Fact]
    public async Task AutomaticObjectSortingAllObjectsTask_ARuleMovesAnObjectToItsTarget()
    {
        // Class 1: computers, class 42: warehouses.
        int office = Node("Office", 42);
        int store = Node("Store", 42);
        int computer = Node("PC-Jana", 1, office);
        // The rule's condition is left empty, it is first in order, and ToObjectId names the
        // target it moves objects into.
        int rule = Scalar("INSERT dbo.ObjectRule (Name, Condition, ToObjectId, IsEnabled, [Order]) VALUES (N'Computers to the store', N'', @store, 1, 1); SELECT SCOPE_IDENTITY()", new { store });
        // FromAllObjects with ObjectsOfTypeId 1 makes every computer a candidate for the rule.
        Execute("INSERT dbo.ObjectRuleMapping (ObjectRuleId, FromAllObjects, ObjectsOfTypeId) VALUES (@rule, 1, 1)", new { rule });

        await Run("AutomaticObjectSortingAllObjectsTask");

        Assert.True(Scalar("SELECT lintParentId FROM dbo.tblNode WHERE intNodeId = @computer", new { computer }) == store, Logged);
        // One audit row, naming where the object came from.
        Assert.Equal(office, Scalar("SELECT FromNodeId FROM dbo.ObjectRuleLog WHERE NodeId = @computer AND ObjectRuleId = @rule", new { computer, rule }));
        // Office, of class 42, is not of the mapped type and stays at the top of the tree.
        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM dbo.tblNode WHERE intNodeId = @office AND lintParentId IS NOT NULL", new { office }));
    }

    [Fact]
    public async Task AutomaticObjectSortingSpecificObjectsTask_MovesOnlyAnObjectChangedSinceTheLastSort()
    {
        int office = Node("Office", 42);
        int store = Node("Store", 42);
        int changed = Node("PC-Jana", 1, office);
        int untouched = Node("PC-Petr", 1, office);
        int rule = Scalar("INSERT dbo.ObjectRule (Name, Condition, ToObjectId, IsEnabled, [Order]) VALUES (N'Computers to the store', N'', @store, 1, 1); SELECT SCOPE_IDENTITY()", new { store });
        Execute("INSERT dbo.ObjectRuleMapping (ObjectRuleId, FromAllObjects, ObjectsOfTypeId) VALUES (@rule, 1, 1)", new { rule });
        // Last sorted an hour ago; since then one computer's model was changed through the property service.
        Execute("INSERT dbo.tProperty (sProperty, dPropertyValue) VALUES (N'ObjectRules.LastSortTime', DATEADD(hour, -1, GETUTCDATE()))");
        // Only this computer gets a change after the last sort time, so only it counts as changed.
        // The lambda returns 0 because InTenant expects a result.
        InTenant(sp => { sp.GetRequiredService<IObjectPropertyService>().UpdateValue(changed, Mimerex.API.Common.Model.Database.tblKind.KindCode.Model, "T14", true, true); return 0; });

        await Run("AutomaticObjectSortingSpecificObjectsTask");

        Assert.True(Scalar("SELECT lintParentId FROM dbo.tblNode WHERE intNodeId = @changed", new { changed }) == store, Logged);
        // PC-Petr matches the same rule but had no change, so it stays in Office.
        Assert.Equal(office, Scalar("SELECT lintParentId FROM dbo.tblNode WHERE intNodeId = @untouched", new { untouched }));
        // The task moves the last sort time up to its run; five minutes leave room for the run's
        // own length.
        Assert.True(Convert.ToDateTime(Value("SELECT dPropertyValue FROM dbo.tProperty WHERE sProperty = N'ObjectRules.LastSortTime'")) > DateTime.UtcNow.AddMinutes(-5));
    }

    [Fact]
    public async Task HandoverProtocolsNotificationsTask_RemindsTheRecipientOfAnUnsignedProtocol()
    {
        // Deleting first leaves exactly one SMTP row, pointing at local port 25 without SSL.
        Execute("DELETE dbo.tSmtp; INSERT dbo.tSmtp (sSmtpAddress, nSmtpPort, bSmtpSsl, SendEmailMethodTypeId) VALUES (N'127.0.0.1', N'25', 0, 3)");
        Execute("INSERT dbo.tProperty (sProperty, sPropertyValue) VALUES (N'Mimerex.StandardSenderAddress', N'assets@example.test')");
        // Rule 2 reminds the person who received the assets one day after the protocol was issued.
        Execute("UPDATE dbo.TransferConfirmAlertRule SET Active = 1, AlertAfterDays = 1 WHERE id = 2");
        // The template is tied to rule 2, which supplies the reminder's subject.
        Execute("INSERT dbo.tEmailTemplate (mSubject, mTextBody, bActive, TransferConfirmAlertRuleId) VALUES (N'Please sign the handover protocol', N'The protocol waits for your signature.', 1, 2)");
        Person("Eva Mala", "eva@example.test");
        // The person's asset user (class 7), matched by e-mail.
        int user = Node("Eva Mala", 7);
        Execute("UPDATE dbo.NodeCust SET Email = N'eva@example.test' WHERE NodeId = @user", new { user });
        // A handover protocol (document kind 2, confirmed by signature) issued two days ago, unsigned.
        int protocol = Scalar(@"INSERT dbo.tblDocument (lintDocumentKindId, TransferConfirmTypeId, lintDestNodeId, IssuedDate)
            VALUES (2, 2, @user, DATEADD(day, -2, GETUTCDATE())); SELECT SCOPE_IDENTITY()", new { user });
        // The tDocument row, joined through AMDocumentId, gives the protocol its name.
        Execute("INSERT dbo.tDocument (AMDocumentId, sDocument) VALUES (@protocol, N'Handover 1')", new { protocol });

        await Run("HandoverProtocolsNotificationsTask");

        // One alert row for the protocol and rule shows the reminder was made.
        Assert.True(Scalar("SELECT COUNT(*) FROM dbo.TransferConfirmAlert WHERE DocumentId = @protocol AND RuleId = 2", new { protocol }) == 1, Logged);
        var mail = new Rebex.Mail.MailMessage();
        // The query has no filter and relies on this being the only queued message; EmlMail holds
        // the raw message bytes.
        mail.Load((byte[])Value("SELECT EmlMail FROM dbo.MailMessage")!);
        Assert.Equal("eva@example.test", mail.To[0].Address);
        Assert.Equal("Please sign the handover protocol", mail.Subject);
    }

    [Fact]
    public async Task HandoverProtocolsNotificationsTask_RemindsTheTechnicianAtTheSourceObjectsEmailWhenNoPersonIsLinked()
    {
        // The same SMTP and sender setup as the previous test, through the shared helper.
        Mailing();
        // Rule 3 reminds the one who handed the assets over, one day after the protocol was issued.
        Execute("UPDATE dbo.TransferConfirmAlertRule SET Active = 1, AlertAfterDays = 1 WHERE id = 3");
        Execute("INSERT dbo.tEmailTemplate (mSubject, mTextBody, bActive, TransferConfirmAlertRuleId) VALUES (N'A handover protocol is still unsigned', N'The protocol waits for a signature.', 1, 3)");
        // The assets came from a store (class 42) that has an e-mail and no person.
        int store = Node("IT store", 42);
        Execute("UPDATE dbo.NodeCust SET Email = N'store@example.test' WHERE NodeId = @store", new { store });
        int user = Node("Eva Mala", 7);
        // The protocol names the store as its source, and the store is where the reminder is
        // expected to go.
        int protocol = Scalar(@"INSERT dbo.tblDocument (lintDocumentKindId, TransferConfirmTypeId, lintSrcNodeId, lintDestNodeId, IssuedDate)
            VALUES (2, 2, @store, @user, DATEADD(day, -2, GETUTCDATE())); SELECT SCOPE_IDENTITY()", new { store, user });
        Execute("INSERT dbo.tDocument (AMDocumentId, sDocument) VALUES (@protocol, N'Handover 2')", new { protocol });

        await Run("HandoverProtocolsNotificationsTask");

        Assert.True(Scalar("SELECT COUNT(*) FROM dbo.TransferConfirmAlert WHERE DocumentId = @protocol AND RuleId = 3", new { protocol }) == 1, Logged);
        Assert.Equal("store@example.test", Queued(Value("SELECT EmlMail FROM dbo.MailMessage")!).To[0].Address);
    }

    [Fact]
    public void AutomaticMonitorCreation_EachScannedMonitorKeepsItsOwnUniqueId()
    {
        // No WHERE clause, so every settings row is switched on.
        Execute("UPDATE dbo.AutomaticMonitorCreation SET IsEnabled = 1, CreateAnywhere = 1, PlaceAlongside = 1");
        // The monitor class (17) with its template, and the ownership property with its "company" value.
        Execute(@"INSERT dbo.tblClass (intClassId, bComputer) VALUES (17, 0);
            INSERT dbo.tblNode (lintClassId, txtName, IsActive, IsTemplate, lintParentId) SELECT 17, N'Template', 1, 1, intNodeId FROM dbo.tblNode WHERE lintClassId = 3;
            INSERT dbo.tblKind (txtName, intKindCode, KindDataTypeId) VALUES (N'Ownership', 200, 1), (N'Computer of the last scan', 201, 1), (N'Last scan date', 202, 2);
            INSERT dbo.tblKindValue (lintKindId, KindValueBehaviorId, txtValue) SELECT intKindId, 0, N'Company' FROM dbo.tblKind WHERE intKindCode = 200");
        int office = Node("Office", 42);
        int computer = Node("PC-Jana", 1, office);
        int scan = Scalar("INSERT dbo.tblDetect (lintComputerNodeId, lintDetectKindId, lintDetectStatusId, dteRqCreated, dteCreated) VALUES (@computer, 1, 1, GETUTCDATE(), GETUTCDATE()); SELECT SCOPE_IDENTITY()", new { computer });
        // Two monitors of the scan, each with its display parameters.
        foreach (var (device, serial) in new[] { ("DISPLAY\\DEL1\\1", "SN-A"), ("DISPLAY\\DEL1\\2", "SN-B") })
            Execute(@"INSERT dbo.tblWbemObject (__CLASS, lintDetectId, PNPDeviceID, SerialNumber, MonitorManufacturer, Caption) VALUES (N'WmiMonitorID', @scan, @device, @serial, N'DEL', N'U2419H');
                INSERT dbo.tblWbemObject (__CLASS, lintDetectId, PNPDeviceID, MaxHorizontalImageSize, MaxVerticalImageSize) VALUES (N'WmiMonitorBasicDisplayParams', @scan, @device, N'121', N'68')", new { scan, device, serial });

        // EvaluateScanAsync is awaited by blocking, since the InTenant lambda is synchronous; the
        // scan is passed as an object built in memory with just its ids.
        InTenant(sp => { sp.GetRequiredService<IAutomaticMonitorCreationService>()
            .EvaluateScanAsync(new Mimerex.API.Common.Model.Database.tblDetect { intDetectId = scan, lintComputerNodeId = computer, lintDetectKindId = 1 }).GetAwaiter().GetResult(); return 0; });

        // Each scanned monitor carries the unique id of the monitor record made from it.
        Assert.Equal(2, Scalar(@"SELECT COUNT(DISTINCT w.UniqueId) FROM dbo.tblWbemObject w JOIN dbo.tblNode n ON n.UniqueId = w.UniqueId
            WHERE w.lintDetectId = @scan AND w.__CLASS = N'WmiMonitorID'", new { scan }));
    }

    [Fact]
    public void CsvImport_ABackgroundCheckOfALargeFileFromTheWebImportsNothing()
    {
        int store = Node("CSV store", 42);
        // Counted after the store is made, so the store does not change the final comparison.
        int objects = Scalar("SELECT COUNT(*) FROM dbo.tblNode");
        // A header plus rows 1 to 501 joined by line breaks: one row over 500.
        var csv = "class;name\n" + string.Join("\n", Enumerable.Range(1, 501).Select(i => $"Computer;CSV-PC-{i}"));
        InTenant(sp => sp.GetRequiredService<ICsvImporter>().Run(new ImportCsvSettings
        {
            InputFileStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(csv)),
            Settings = new ImportCsvSettingsInternal { Action = ImportAction.Check, Origin = ImportOrigin.WebApp, ImportedObjectsParentId = store, SkipErrors = true, Separator = ";" }
        }));

        // More than 500 rows: the check is a background job of the tenant's job server.
        Assert.True(ServiceHost.RunJobsUntil(connectionString, () => Scalar("SELECT COUNT(*) FROM HangFire.Job WHERE StateName = N'Succeeded'") == 1, TimeSpan.FromMinutes(5)), Logged);
        // The import's row shows its validation finished with no error.
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.Import WHERE ValidationFinished = 1 AND Error = 0"));
        // A check writes no object.
        Assert.Equal(objects, Scalar("SELECT COUNT(*) FROM dbo.tblNode"));
    }

    void Mailing()
    {
        // Port is stored as text, SSL is off and the send method is type 3; deleting first leaves
        // exactly one SMTP row.
        Execute("DELETE dbo.tSmtp; INSERT dbo.tSmtp (sSmtpAddress, nSmtpPort, bSmtpSsl, SendEmailMethodTypeId) VALUES (N'127.0.0.1', N'25', 0, 3)");
        Execute("INSERT dbo.tProperty (sProperty, sPropertyValue) VALUES (N'Mimerex.StandardSenderAddress', N'assets@example.test')");
    }

    /// <summary>
    /// Sending mail set up (SMTP, the sender), the assignment status property (kind code 191, its
    /// first value "Pending") on computers, and the two assignment messages, each with a subject of
    /// its own; returns the status kind.
    /// </summary>
    int AssetAssignment(string settings)
    {
        Mailing();
        // The settings text is added after a comma, so it must be a non-empty SET item:
        // "RequireReceptionConfirmation = 1" ends the statement as "...,
        // RequireReceptionConfirmation = 1", while an empty string leaves a trailing comma and the
        // statement fails.
        Execute(@"UPDATE dbo.AssetAssignmentSettings SET ReceptionConfirmationSubject = N'Please confirm your new assets',
            ReceptionConfirmationText = N'<p>You received:</p>[$CommentForRecipient$]',
            NotificationOfReturnedAssetSubject = N'Your assets were returned', NotificationOfReturnedAssetText = N'<p>Thank you for returning them.</p>', " + settings);
        // The status kind is looked up by its code, then attached to class 1 so computers carry
        // it.
        int kind = Scalar("SELECT intKindId FROM dbo.tblKind WHERE intKindCode = 191");
        Execute("INSERT dbo.ClassKind (KindId, ClassId) VALUES (@kind, 1)", new { kind });
        return kind;
    }

    /// <summary>Moves the object as the objects' move does (spMoveNode, then the service's check of who is responsible for it now).</summary>
    void Move(int node, int target)
    {
        int admin = Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1");
        // The responsible users have to be read before spMoveNode, since the check afterwards
        // compares them with who is responsible after the move.
        var before = InTenant(sp => sp.GetRequiredService<IObjectPropertyService>().GetResponsibleUsers([node]).ToList());
        Execute("EXEC dbo.spMoveNode @node, @target, @admin", new { node, target, admin });
        InTenant(sp => { sp.GetRequiredService<IObjectPropertyService>().CheckForAssignedAndReturnedAsset(before, admin); return 0; });
    }

    static Rebex.Mail.MailMessage Queued(object eml)
    {
        var mail = new Rebex.Mail.MailMessage();
        // The cast throws if the value is not a byte array.
        mail.Load((byte[])eml);
        return mail;
    }

    [Fact]
    public async Task SendNotificationOfAssignedAssetTask_AsksThePersonGivenAnAssetToConfirmIt()
    {
        int kind = AssetAssignment("RequireReceptionConfirmation = 1");
        Person("Eva Mala", "eva@example.test");
        int user = Node("Eva Mala", 7);
        Execute("UPDATE dbo.NodeCust SET Email = N'eva@example.test' WHERE NodeId = @user", new { user });
        int laptop = Node("Laptop 7", 1);
        // This comment is expected to fill the [$CommentForRecipient$] placeholder of the
        // confirmation text.
        Execute("UPDATE dbo.NodeCust SET CommentForRecipientAssetAssignment = N'For the trip' WHERE NodeId = @laptop", new { laptop });

        Move(laptop, user);
        // The move to the user alone has set the assignment status to its first value.
        Assert.Equal("Pending", Value("SELECT StatusAssetAssignment FROM dbo.NodeCust WHERE NodeId = @laptop", new { laptop }));
        // The object's diary rows the pending assignments are read from: the status set by hand
        // (log kind 13 of the status kind) and the move (history flag 768, MoveTo), added here two
        // hours back (an assignment younger than an hour waits for the next run; the database's
        // spUpdatePropertyValue writes no such log row).
        Execute(@"INSERT dbo.tblLog (lintNodeId, dteLog, lintLogKindId, KindId) VALUES (@laptop, DATEADD(hour, -2, GETUTCDATE()), 13, @kind);
            INSERT dbo.tblHistory (lintNodeId, dteDateTime, intFlags, lintOp2NodeId) VALUES (@laptop, DATEADD(hour, -2, GETUTCDATE()), 768, @user)", new { laptop, kind, user });

        // Runs only after the back-dated diary rows exist, since the task reads the pending
        // assignments from them.
        await Run("SendNotificationOfAssignedAssetTask");

        var eml = Value("SELECT EmlMail FROM dbo.MailMessage");
        Assert.True(eml != null, Logged);
        var mail = Queued(eml!);
        // The recipient is in Bcc here, not in To.
        Assert.Equal("eva@example.test", mail.Bcc[0].Address);
        Assert.Equal("Please confirm your new assets", mail.Subject);
        Assert.Contains("For the trip", mail.BodyHtml);
        Assert.Contains("Laptop 7", mail.BodyHtml);
        // Logged as notified (log kind 105): the next run sends nothing more.
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.tblLog WHERE lintNodeId = @laptop AND lintLogKindId = 105", new { laptop }));
        // A second run finds the notified row and queues nothing, so one message remains.
        await Run("SendNotificationOfAssignedAssetTask");
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.MailMessage"));
    }

    [Fact]
    public async Task SendNotificationOfReturnedAssetTask_TellsThePersonAnAssetWentBackToTheStore()
    {
        int kind = AssetAssignment("SendNotificationOfReturnedAsset = 1");
        // Class 42: a warehouse.
        int store = Node("Store", 42);
        // Person's returned id is the FromPersonId expected on the returned asset row.
        int eva = Person("Eva Mala", "eva@example.test");
        int user = Node("Eva Mala", 7);
        Execute("UPDATE dbo.NodeCust SET Email = N'eva@example.test' WHERE NodeId = @user", new { user });
        // The laptop starts under the user and holds the Pending status, so the move to the store
        // counts as a return.
        int laptop = Node("Laptop 7", 1, user);
        Execute("EXEC dbo.spUpdatePropertyValue @laptop, @kind, N'Pending'", new { laptop, kind });

        Move(laptop, store);
        // Moving to the store clears the status and records the return against Eva.
        Assert.Null(Value("SELECT StatusAssetAssignment FROM dbo.NodeCust WHERE NodeId = @laptop", new { laptop }));
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.ReturnedAsset WHERE NodeId = @laptop AND FromPersonId = @eva", new { laptop, eva }));
        // Returned two hours ago (a return younger than an hour waits for the next run).
        Execute("UPDATE dbo.ReturnedAsset SET ChangeDate = DATEADD(hour, -2, GETUTCDATE())");

        await Run("SendNotificationOfReturnedAssetTask");

        var eml = Value("SELECT EmlMail FROM dbo.MailMessage");
        Assert.True(eml != null, Logged);
        var mail = Queued(eml!);
        Assert.Equal("eva@example.test", mail.Bcc[0].Address);
        Assert.Equal("Your assets were returned", mail.Subject);
        // The returned row is removed once the message is queued, so a later run does not repeat
        // it.
        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM dbo.ReturnedAsset"));
    }

    [Fact]
    public async Task SendNotificationOfReturnedAssetTask_WithoutAReportTemplateSendsNoAttachment()
    {
        // With no report template set, the message is expected to go without an attachment.
        int kind = AssetAssignment("SendNotificationOfReturnedAsset = 1, NotificationOfReturnedAssetPrintReportTemplateId = NULL");
        int store = Node("Store", 42);
        Person("Eva Mala", "eva@example.test");
        int user = Node("Eva Mala", 7);
        Execute("UPDATE dbo.NodeCust SET Email = N'eva@example.test' WHERE NodeId = @user", new { user });
        int laptop = Node("Laptop 7", 1, user);
        Execute("EXEC dbo.spUpdatePropertyValue @laptop, @kind, N'Pending'", new { laptop, kind });
        Move(laptop, store);
        Execute("UPDATE dbo.ReturnedAsset SET ChangeDate = DATEADD(hour, -2, GETUTCDATE())");

        await Run("SendNotificationOfReturnedAssetTask");

        var eml = Value("SELECT EmlMail FROM dbo.MailMessage");
        Assert.True(eml != null, Logged);
        Assert.Empty(Queued(eml!).Attachments);
    }

    [Fact]
    public async Task AssetCheckTask_AsksTheResponsiblePersonToConfirmAnAssetToBeChecked()
    {
        Mailing();
        Execute(@"UPDATE dbo.AssetCheckSettings SET AssetConfirmationByResponsibleUsers = 1, SendNotificationForConfirmation = 1,
            ConfirmationNotificationSubject = N'Please confirm you still have your assets', ConfirmationNotificationText = N'<p>See [$MyAssetPageUrl$].</p>'");
        // Changes are notified at once (the default waits an hour for further changes).
        Execute("INSERT dbo.tProperty (sProperty, iPropertyValue) VALUES (N'AM.AssetCheck.NotificationDelayMinutes', 0)");
        // The asset check status property (kind code 178) on computers; its first value is to be confirmed by the user.
        Execute("INSERT dbo.ClassKind (KindId, ClassId) SELECT intKindId, 1 FROM dbo.tblKind WHERE intKindCode = 178");
        Person("Eva Mala", "eva@example.test");
        int user = Node("Eva Mala", 7);
        Execute("UPDATE dbo.NodeCust SET Email = N'eva@example.test' WHERE NodeId = @user", new { user });
        // Under the user node, whose e-mail address the reminder is expected at.
        int laptop = Node("Laptop 7", 1, user);
        // Set through the objects' property service, with its change-log entry.
        InTenant(sp => { sp.GetRequiredService<IObjectPropertyService>().UpdateValue(laptop, Mimerex.API.Common.Model.Database.tblKind.KindCode.AM_AssetCheck_Status, "Pending", true, true); return 0; });

        await Run("AssetCheckTask");

        var eml = Value("SELECT EmlMail FROM dbo.MailMessage");
        Assert.True(eml != null, Logged);
        var mail = Queued(eml!);
        Assert.Equal("eva@example.test", mail.Bcc[0].Address);
        Assert.Equal("Please confirm you still have your assets", mail.Subject);
        // The [$MyAssetPageUrl$] placeholder is expected to expand to a link containing this path.
        Assert.Contains("/Person/Detail?tab=asset", mail.BodyHtml);
        // Logged as notified (log kind 14 of the asset check request kind).
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.tblLog l JOIN dbo.tblKind k ON k.intKindId = l.KindId AND k.intKindCode = 241 WHERE l.lintNodeId = @laptop AND l.lintLogKindId = 14", new { laptop }));
    }

    [Fact]
    public async Task SamAlertDetectionTask_PlansAScanOfAnAlertedComputerAndResolvesAnAlertWhoseProductIsGone()
    {
        int computer = Node("PC-Jana", 1);
        int kept = Scalar("INSERT dbo.tblProduct (ProductStateId) VALUES (2); SELECT SCOPE_IDENTITY()");
        int gone = Scalar("INSERT dbo.tblProduct (ProductStateId) VALUES (2); SELECT SCOPE_IDENTITY()");
        // Still installed: the first product; the second was uninstalled.
        Execute(@"INSERT dbo.tblInstHist (lintProductId, lintComputerNodeId, Installed) VALUES (@kept, @computer, GETUTCDATE()), (@gone, @computer, GETUTCDATE());
            UPDATE dbo.tblInstHist SET Uninstalled = GETUTCDATE() WHERE lintProductId = @gone", new { kept, gone, computer });
        // Unlicensed installations alerted, and the computer last scanned never (scans older than 7 days are refreshed).
        Execute("UPDATE dbo.SamAlertConfig SET CheckingDetectPeriod = N'7', SendTimeHour = 6");
        int keptAlert = Scalar("INSERT dbo.SamAlert (ProductId, ComputerId) VALUES (@kept, @computer); SELECT SCOPE_IDENTITY()", new { kept, computer });
        int goneAlert = Scalar("INSERT dbo.SamAlert (ProductId, ComputerId) VALUES (@gone, @computer); SELECT SCOPE_IDENTITY()", new { gone, computer });

        await Run("SamAlertDetectionTask");

        // A software scan (kind 2) queued for the computer, with its options from the default profile.
        int scan = Scalar("SELECT COUNT(*) FROM dbo.tblDetect WHERE lintComputerNodeId = @computer AND lintDetectKindId = 2 AND dteCreated IS NULL", new { computer });
        Assert.True(scan == 1, Logged);
        // Exactly one options row across all this computer's scans.
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.tblDetectOpts o JOIN dbo.tblDetect d ON d.intDetectId = o.lintDetectId WHERE o.lintComputerNodeId = @computer", new { computer }));
        // The alert for the uninstalled product is resolved; the one still installed stays open.
        Assert.NotNull(Value("SELECT ResolvedDate FROM dbo.SamAlert WHERE id = @goneAlert", new { goneAlert }));
        Assert.Null(Value("SELECT ResolvedDate FROM dbo.SamAlert WHERE id = @keptAlert", new { keptAlert }));
    }

    [Fact]
    public async Task PlanNewDetectionsTask_PlansAScanOfAComputerWhoseLastScanIsOlderThanItsProfileAsks()
    {
        // The default scan profile asks for a scan every 7 days.
        Execute("UPDATE dbo.DetectProfile SET DetectPeriod = 7 WHERE DefaultProfile = 1");
        int due = Node("PC-Old", 1);
        int fresh = Node("PC-New", 1);
        // Scanned 10 and 2 days ago (requested, made and imported).
        Execute(@"INSERT dbo.tblDetect (lintComputerNodeId, lintDetectKindId, lintDetectStatusId, dteRqCreated, dteCreated, dteImported)
            VALUES (@due, 3, 1, DATEADD(day, -10, GETUTCDATE()), DATEADD(day, -10, GETUTCDATE()), DATEADD(day, -10, GETUTCDATE())),
                   (@fresh, 3, 1, DATEADD(day, -2, GETUTCDATE()), DATEADD(day, -2, GETUTCDATE()), DATEADD(day, -2, GETUTCDATE()))", new { due, fresh });

        await Run("PlanNewDetectionsTask");

        Assert.True(Scalar("SELECT COUNT(*) FROM dbo.tblDetect WHERE lintComputerNodeId = @due AND dteCreated IS NULL AND dteImported IS NULL", new { due }) == 1, Logged);
        // PC-New still has only its original scan.
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.tblDetect WHERE lintComputerNodeId = @fresh", new { fresh }));
    }

    [Fact]
    public async Task DetectRemoveUnusedFilesRegsTask_DropsFilesAndUninstallEntriesNoScanHolds()
    {
        int computer = Node("PC-Jana", 1);
        int scan = Scalar("INSERT dbo.tblDetect (lintComputerNodeId, lintDetectKindId, lintDetectStatusId, dteRqCreated) VALUES (@computer, 3, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()", new { computer });
        int usedFile = Scalar("INSERT dbo.tblFile (txtName, txtExt) VALUES (N'word', N'exe'); SELECT SCOPE_IDENTITY()");
        int oldFile = Scalar("INSERT dbo.tblFile (txtName, txtExt) VALUES (N'setup', N'exe'); SELECT SCOPE_IDENTITY()");
        int usedEntry = Scalar("INSERT dbo.tblRegUninstall (txtDisplayName) VALUES (N'Office'); SELECT SCOPE_IDENTITY()");
        int oldEntry = Scalar("INSERT dbo.tblRegUninstall (txtDisplayName) VALUES (N'Old tool'); SELECT SCOPE_IDENTITY()");
        // Only the used file and entry are linked to a scan; the other two are held by none.
        Execute("INSERT dbo.tblDetFile (lintDetectId, lintFileId) VALUES (@scan, @usedFile); INSERT dbo.DetRegUninstall (DetectId, RegUninstallId) VALUES (@scan, @usedEntry)", new { scan, usedFile, usedEntry });

        await Run("DetectRemoveUnusedFilesRegsTask");

        Assert.True(Scalar("SELECT COUNT(*) FROM dbo.tblFile WHERE intFileId = @oldFile", new { oldFile }) == 0, Logged);
        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM dbo.tblRegUninstall WHERE intRegUninstallId = @oldEntry", new { oldEntry }));
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.tblFile WHERE intFileId = @usedFile", new { usedFile }));
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.tblRegUninstall WHERE intRegUninstallId = @usedEntry", new { usedEntry }));
    }

    [Fact]
    public void RecalculatingTheLockoutsOfOneLockingKindKeepsThoseOfAnotherKindOfTheScannerAndClass()
    {
        // Scanner 1 (Intune, as its hardware task recalculates), class 1: the serial number (12) locks
        // the manufacturer (16) and the supplier (38); then the model (96) locks the manufacturer.
        InTenant(sp =>
        {
            var assetLib = sp.GetRequiredService<IAssetLibService>();
            // Codes in the list are comma-separated, so "16,38" gives two rows for locking code 12
            // and "16" one row for code 96.
            assetLib.RecalculateScannerPropertyLockoutByClass(1, 1, 12, "16,38");
            assetLib.RecalculateScannerPropertyLockoutByClass(1, 1, 96, "16");
            return 0;
        });

        const string pairs = "SELECT COUNT(*) FROM dbo.ScannerPropertyLockout l JOIN dbo.tblKind k ON k.intKindId = l.LockingKindId WHERE l.ScannerId = 1 AND l.ClassId = 1 AND k.intKindCode = @code";
        // Still 2 after the second call, so recalculating for code 96 did not remove the rows of
        // code 12.
        Assert.Equal(2, Scalar(pairs, new { code = 12 }));
        Assert.Equal(1, Scalar(pairs, new { code = 96 }));
    }
}
