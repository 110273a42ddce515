/*
 * Round-trips service configuration through the Sections facade. A service tree seeded with raw
 * SQL is exported, the XML is deserialized into MimerexConfigurationXmlModel, checked with
 * ValidateBeforeImport, and then imported under another parent. Start must run after the seed rows
 * and before any Sections call, because it adds an administrator and wires the library as that
 * person; the validate and import calls also take that person's id. The tests check what is copied
 * (subservices, localizations, notification defaults, templates, form parts, and ticket types with
 * their states), what is refused (a taken name or an unknown parent), and how document
 * placeholders are renumbered.
 */
using System.Text;
using System.Xml.Serialization;
using Mimerex.API.SD;
using Mimerex.API.SD.Model.XmlExport;
using Xunit;

namespace Mimerex.SD.Tests;

/// <summary>
/// The admin's service export and import through the Sections facade, as the web app's
/// SectionsController calls it, on a fresh database.
/// </summary>
[Collection("LibraryLifecycle")]
public class SectionXmlExportImportTests() : SdDatabase("sdxml")
{


    /// <summary>Wires the library as the programs do; returns an administrator's person id.</summary>
    int Start()
    {
        // The administrator needs no email; only the id and role matter here.
        int adminId = Scalar(@"INSERT dbo.tPerson (sPerson, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (N'Ada Admin', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        // Adds the person to every role with RoleBehaviorId 3 in the fresh database, one row per
        // such role.
        Scalar($"INSERT dbo.tRolePerson (liRolePersonRoleId, liRolePersonPersonId) SELECT iRoleId, {adminId} FROM dbo.tRole WHERE RoleBehaviorId = 3; SELECT 1");

        Wire(adminId);
        return adminId;
    }

    [Fact]
    public void ExportedServiceWithSubtreeIsImportedUnderAnotherParent()
    {
        // The type used by the exported service; the last assert of this test shows the import
        // finds it by name.
        int typeId = Scalar("INSERT dbo.TicketType (TicketType, TicketTypeBehaviorId) VALUES (N'Incident', 1); SELECT SCOPE_IDENTITY()");
        // 501 is the exported root, 502 is its child, and 503 is a separate root with type 0 that
        // serves as the import target.
        Scalar($@"INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, liHdSectionParentHdSectionId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES
            (501, N'Printers', {typeId}, NULL, N'[#', N']'), (502, N'Toner', {typeId}, 501, NULL, NULL), (503, N'Facilities', 0, NULL, NULL, NULL); SELECT 1");
        // The copied form column must point to this same column id, so columns are reused rather
        // than copied.
        int columnId = Scalar("INSERT dbo.tColumn (sTable, sColumn, sTitle, nOrder) VALUES (N'tHdTicketCust', N'Floor', N'Floor', 1); SELECT SCOPE_IDENTITY()");
        Scalar($@"INSERT dbo.NewTicketFormColumn (ColumnId, SectionId, [Order], Required) VALUES ({columnId}, 501, 1, 1);
            INSERT dbo.NewTicketFormTextBlock (SectionId, [Order], TextHtml, ColSpan) VALUES (501, 2, N'<p>Say which printer.</p>', 1); SELECT 1");
        // Each of these rows belongs to service 501, and each is asserted again on the imported
        // copy.
        Scalar(@"INSERT dbo.tHdSectionPerson (liHdSectionPersonHdSectionId, bHdSectionPersonNotifyUserOnHdTicketResolved) VALUES (501, 1);
            INSERT dbo.tEmailTemplate (liHdSectionId, sNotificationKind, mSubject, mTextBody, bActive) VALUES (501, N'NotifyUserOnHdTicketResolved', N'Solved', N'Your request is solved.', 1);
            INSERT dbo.NewTicketFormSection (SectionId, Name, Expand, [Order]) VALUES (501, N'Device', 1, 1);
            INSERT dbo.tLocalization (iLocaleId, iRecordId, sTable, sAttribute, mLocalization, NeedsUpdate) VALUES (1033, 501, N'tHdSection', N'sHdSectionShort', N'PRN', 0); SELECT 1");
        int adminId = Start();
        // Counted after Start and before validation, so the count after validation shows that
        // nothing was added.
        int sections = Scalar("SELECT COUNT(*) FROM dbo.tHdSection");

        MimerexConfigurationXmlModel config;
        // Passing true brings the child Toner along, as the list of valid services below shows.
        using (var stream = Sections.Export(501, true))
        {
            // ToArray copies the whole buffer without moving Position, so the deserializer still
            // reads from where the stream was handed over.
            var xml = Encoding.UTF8.GetString(((MemoryStream)stream).ToArray());
            Assert.Contains("<HdSections>", xml);
            Assert.Contains("<TicketTypes>", xml);
            config = (MimerexConfigurationXmlModel)new XmlSerializer(typeof(MimerexConfigurationXmlModel)).Deserialize(stream);
        }

        // Checked against target 503 as the administrator; the result is a plan and writes
        // nothing.
        var check = Sections.ValidateBeforeImport(503, config, adminId);
        Assert.True(check.Valid, check.ErrorMessage);
        // The parent comes before its child in the list of services that would be created.
        Assert.Equal(new[] { "Printers", "Toner" }, check.ImportPrintModel.Single(p => p.PrintType == PrintType.ValidSection).Items);
        // Validation writes nothing.
        Assert.Equal(sections, Scalar("SELECT COUNT(*) FROM dbo.tHdSection"));

        var result = Sections.Import(503, config, adminId);

        Assert.True(result.Valid, result.ErrorMessage);
        // The copy is found by its name, its new parent and the same type id.
        int copyId = Scalar($"SELECT iHdSectionId FROM dbo.tHdSection WHERE sHdSection = N'Printers' AND liHdSectionParentHdSectionId = 503 AND TicketTypeId = {typeId}");
        // The copy has a new id, and the original 501 stays in place.
        Assert.NotEqual(501, copyId);
        // The child hangs under the copy's new id, so the parent link was remapped.
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.tHdSection WHERE sHdSection = N'Toner' AND liHdSectionParentHdSectionId = {copyId}"));
        // What the service carries comes along: localized texts, notification defaults,
        // templates, the new-ticket form.
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.tLocalization WHERE sTable = N'tHdSection' AND iRecordId = {copyId} AND iLocaleId = 1033 AND sAttribute = N'sHdSectionShort' AND mLocalization = N'PRN'"));
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.tHdSectionPerson WHERE liHdSectionPersonHdSectionId = {copyId} AND bHdSectionPersonNotifyUserOnHdTicketResolved = 1"));
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.tEmailTemplate WHERE liHdSectionId = {copyId} AND sNotificationKind = N'NotifyUserOnHdTicketResolved' AND mSubject = N'Solved' AND bActive = 1"));
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.NewTicketFormSection WHERE SectionId = {copyId} AND Name = N'Device' AND Expand = 1"));
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.NewTicketFormColumn WHERE SectionId = {copyId} AND ColumnId = {columnId} AND Required = 1"));
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.NewTicketFormTextBlock WHERE SectionId = {copyId} AND TextHtml = N'<p>Say which printer.</p>'"));
        // The ticket type is matched by name, not created again.
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.TicketType WHERE TicketType = N'Incident'"));

        // The same file again under the same parent: the name is taken, so nothing is imported.
        var again = Sections.ValidateBeforeImport(503, config, adminId);
        // Called before the asserts, so they also hold once the result has been rendered.
        again.BuildHtml(false);
        Assert.False(again.Valid);
        // Only the root, Printers, is reported as taken; its child is not listed.
        Assert.Equal(new[] { "Printers" }, again.ImportPrintModel.Single(p => p.PrintType == PrintType.InvalidSection).Items);
    }

    [Fact]
    public void TicketTypeMissingHereComesInWithItsStatesAndTheirLinks()
    {
        int typeId = Scalar("INSERT dbo.TicketType (TicketType, TicketTypeBehaviorId) VALUES (N'Change', 1); SELECT SCOPE_IDENTITY()");
        int newStateId = Scalar($"INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState, [Order]) VALUES ({typeId}, 1, N'New', 1); SELECT SCOPE_IDENTITY()");
        int approvalStateId = Scalar($"INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState, [Order], IsApprovalState) VALUES ({typeId}, 2, N'Approval', 2, 1); SELECT SCOPE_IDENTITY()");
        // The Approval state sends rejections back to New, and New may move to Approval. Service
        // 602, with type 0, is the target.
        Scalar($@"UPDATE dbo.TicketState SET OnRejectedStateId = {newStateId} WHERE id = {approvalStateId};
            INSERT dbo.TicketStateRelation (BeginTicketStateId, EndTicketStateId) VALUES ({newStateId}, {approvalStateId});
            INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId) VALUES (601, N'Changes', {typeId}), (602, N'Projects', 0); SELECT 1");
        int adminId = Start();

        MimerexConfigurationXmlModel config;
        // False exports service 601 alone, without its subtree.
        using (var stream = Sections.Export(601, false))
            config = (MimerexConfigurationXmlModel)new XmlSerializer(typeof(MimerexConfigurationXmlModel)).Deserialize(stream);
        // The type here goes by another name now, so the file's type is new to this database.
        Scalar($"UPDATE dbo.TicketType SET TicketType = N'Change (old)' WHERE id = {typeId}; SELECT 1");

        // Since no type is named Change any more, the file's type is listed as one to be created.
        var check = Sections.ValidateBeforeImport(602, config, adminId);
        Assert.Equal(new[] { "Change" }, check.ImportPrintModel.Single(p => p.PrintType == PrintType.ValidTicketType).Items);
        var result = Sections.Import(602, config, adminId);

        Assert.True(result.Valid, result.ErrorMessage);
        // Found by name, because the renamed original still exists next to the new type.
        int newTypeId = Scalar("SELECT id FROM dbo.TicketType WHERE TicketType = N'Change'");
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.tHdSection WHERE sHdSection = N'Changes' AND liHdSectionParentHdSectionId = 602 AND TicketTypeId = {newTypeId}"));
        int copiedNewId = Scalar($"SELECT id FROM dbo.TicketState WHERE TicketTypeId = {newTypeId} AND TicketState = N'New'");
        // OnRejectedStateId must point to the copied New state, not to newStateId, so state links
        // were remapped inside the new type.
        int copiedApprovalId = Scalar($"SELECT id FROM dbo.TicketState WHERE TicketTypeId = {newTypeId} AND TicketState = N'Approval' AND IsApprovalState = 1 AND OnRejectedStateId = {copiedNewId}");
        // The New-to-Approval transition was copied between the two copied states.
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.TicketStateRelation WHERE BeginTicketStateId = {copiedNewId} AND EndTicketStateId = {copiedApprovalId}"));
    }

    [Fact]
    public void ValidateRefusesAnUnknownParent()
    {
        int adminId = Start();
        // A minimal configuration: one service name and a locale, with no ticket types.
        var config = new MimerexConfigurationXmlModel
        {
            LCID = 1033,
            HdSections = new() { new HdSectionXmlModel { sHdSection = "Printers" } }
        };

        // No service with id 999 is seeded, so the parent is unknown.
        var check = Sections.ValidateBeforeImport(999, config, adminId);

        Assert.False(check.Valid);
        Assert.False(string.IsNullOrEmpty(check.ErrorMessage));
        // The refusal comes before anything is listed, so the print model stays empty.
        Assert.Empty(check.ImportPrintModel);
    }

    [Fact]
    public void ImportedPlaceholdersPointAtTheNewDocumentsEvenWhenTheIdsOverlap()
    {
        // Document 12 becomes 40 and document 40 becomes 50 on import.
        var documents = new[] { new DocumentXmlModel { iDocumentId = 12, NewDocumentId = 40 }, new DocumentXmlModel { iDocumentId = 40, NewDocumentId = 50 } };

        // Each placeholder is mapped from its original id. Mapping 12 to 40 first and then 40 to
        // 50 would turn both images into 50.
        var html = DocumentXmlModel.ReplaceCidsInHtml("<img src=\"[$cid:12$]\"><img src=\"[$cid:40$]\">", documents);

        // The first image gets 40 and the second gets 50.
        Assert.Equal("<img src=\"[$cid:40$]\"><img src=\"[$cid:50$]\">", html);
    }
}
