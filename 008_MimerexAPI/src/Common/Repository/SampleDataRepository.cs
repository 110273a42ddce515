/*
 * Seeds and removes the demo data with parameterized Dapper SQL, each method opening a scope from
 * dbContext and running in its transaction. Inserted names pass through Sample, so the removal can
 * find rows by their suffix; FixTickets instead flags tickets created elsewhere with IsSample.
 * Some calls depend on earlier ones: InsertLicenses takes the ids InsertProducts returned, and
 * InsertTicketTemplateColumns, InsertKnowledgeBaseSection and InsertNewsSection find the rows of
 * InsertTicketTemplates, InsertKnowledgeBase and InsertNews by their suffixed names, so they must
 * run after them under the same culture. RemoveSampleData undoes all of it in one batch.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Resources;
using Mimerex.Context.DB;
using Dapper;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Mimerex.API.Common.Repository
{
    /// <summary>
    /// Rows of the sample data. Persons, groups, tickets and objects carry IsSample; the tables
    /// without that column (organizations, products, licences, ticket templates, articles, news) are
    /// marked by the localized "(Sample)" suffix of their name, which RemoveSampleData matches.
    /// </summary>
    internal class SampleDataRepository : RepositoryBase, ISampleDataRepository
    {
        // The sample data is seeded only in these database languages (see SampleDataService).
        private static readonly int[] SampleLocaleIds = { 1029, 1033 };

        // The service's tickets are placed in section 2 (Technical support).
        private const int SampleSectionId = 2;

        // Products in the order SampleDataService addresses them by index (licences and installations).
        private static readonly string[] ProductNames =
        {
            "Microsoft 365 Apps", "Windows 11 Pro", "Endpoint Security", "Visual Studio Code",
            "Adobe Acrobat Reader", "Google Chrome", "SQL Server 2022", "Windows Server 2022"
        };

        // Quantity unit of each product's licence (LicKind): 2 per user, 1 per computer. The service
        // assigns licences 0, 3 and 4 to persons, the others to computers and servers.
        private static readonly int[] LicKindIds = { 2, 1, 1, 2, 2, 1, 1, 1 };

        /// <summary>
        /// The base constructor rejects a null dbContext.
        /// </summary>
        public SampleDataRepository(IDbContext dbContext) : base(dbContext)
        { }

        /// <summary>
        /// The suffix comes from Localization.Sample at call time, so Sample("Contoso") yields
        /// "Contoso (" plus that word plus ")"; later lookups by name only find rows inserted under
        /// the same localized word.
        /// </summary>
        private static string Sample(string name) => $"{name} ({Localization.Sample})";

        /// <summary>
        /// The "(Sample)" suffix in every seeded language, since the removal may run under another
        /// thread culture than the insert did.
        /// </summary>
        private static string SamplePatterns() => string.Join('|', SampleLocaleIds
            .Select(id => $"% ({Localization.ResourceManager.GetString(nameof(Localization.Sample), new CultureInfo(id))})")
            .Append($"% ({Localization.Sample})")
            .Distinct());

        public void RemoveSampleData()
        {
            Log.Trace("");
            // These subqueries are pasted as text into the IN clauses and are evaluated anew by
            // each statement, so every statement that uses sampleTickets, sampleNodes,
            // samplePersons or sampleRoles must come before the delete of those flagged rows;
            // after that delete the subquery is empty and the dependent rows would stay.
            const string sampleNodes = "select intNodeId from tblNode where IsSample = 1";
            const string sampleTickets = "select iHdTicketId from tHdTicket where IsSample = 1";
            const string samplePersons = "select iPersonId from tPerson where IsSample = 1";
            const string sampleRoles = "select iRoleId from tRole where IsSample = 1";
            // sampleLicenses and sampleProducts join the @p table that is declared inside the
            // batch, so they only work within this one Execute text.
            const string sampleLicenses = "select intLicHistId from tblLicHist l join @p p on l.txtLicName like p.pattern";
            const string sampleProducts = "select intProductId from tblProduct pr join @p p on pr.txtName like p.pattern";
            using (var scope = dbContext.GetScope())
            {
                // string_split needs SQL Server compatibility level 130 or higher. Licence items
                // and node-product links go before licences and products, ticket approvals, acts
                // and links before tHdTicket, node properties, history and relations before
                // tblNode, and role memberships and section assignments before persons and roles.
                scope.Connection.Execute($@"
declare @p table (pattern nvarchar(400));
insert into @p (pattern) select value from string_split(@patterns, '|');

delete from tblLicHistItem where NodeId in ({sampleNodes}) or lintLicHistId in ({sampleLicenses});
delete from tblLicHist where intLicHistId in ({sampleLicenses});
delete from tNodeProduct where liNodeId in ({sampleNodes}) or liProductId in ({sampleProducts});
delete from tblProduct where intProductId in ({sampleProducts});

delete from tHdTicketApprovalItem where liHdTicketApprovalItemHdTicketApprovalId in (select iHdTicketApprovalId from tHdTicketApproval where liHdTicketApprovalHdTicketId in ({sampleTickets}));
delete from tHdTicketApproval where liHdTicketApprovalHdTicketId in ({sampleTickets});
delete from PersonEventDisplay where ActId in (select iActId from tAct where liActHdTicketId in ({sampleTickets})) or PersonId in ({samplePersons});
delete from PersonTicketDisplay where TicketId in ({sampleTickets}) or PersonId in ({samplePersons});
delete from TicketNode where TicketId in ({sampleTickets}) or NodeId in ({sampleNodes});
delete from TicketRelation where BeginHdTicketId in ({sampleTickets}) or EndHdTicketId in ({sampleTickets});
delete from tAct where liActHdTicketId in ({sampleTickets});
delete from tHdTicket where IsSample = 1;

delete from tblProperty where lintNodeId in ({sampleNodes});
delete from NodeCust where NodeId in ({sampleNodes});
delete from tblInstHist where lintComputerNodeId in ({sampleNodes});
delete from tblHistory where lintNodeId in ({sampleNodes});
delete from tblLog where lintNodeId in ({sampleNodes});
delete from NodeRelationCust where NodeRelationId in (select id from NodeRelation where BeginNodeId in ({sampleNodes}) or EndNodeId in ({sampleNodes}));
delete from NodeRelationCustChange where NodeRelationId in (select id from NodeRelation where BeginNodeId in ({sampleNodes}) or EndNodeId in ({sampleNodes}));
delete from NodeRelation where BeginNodeId in ({sampleNodes}) or EndNodeId in ({sampleNodes});
delete from tblNodeParent where lintNodeId in ({sampleNodes}) or lintParentNodeId in ({sampleNodes});
delete from tblNode where IsSample = 1;

delete from tRolePerson where liRolePersonPersonId in ({samplePersons})
    or liRolePersonRoleId in ({sampleRoles}) or liRolePersonIncludedRoleId in ({sampleRoles});
delete from tRoleRole where liRoleRoleRoleId in ({sampleRoles}) or liRoleRoleMemberRoleId in ({sampleRoles});
delete from tSlaRights where liSlaRightsRoleId in ({sampleRoles}) or liSlaRightsPersonId in ({samplePersons});
delete from HdSectionManager where PersonId in ({samplePersons});
delete from HdSectionOperator where PersonId in ({samplePersons});
delete from HdSectionSolver where PersonId in ({samplePersons});
delete from HdSectionReader where PersonId in ({samplePersons});
delete from tPerson where IsSample = 1;
delete from tRole where IsSample = 1;
delete from tAccount where iAccountId in (select iAccountId from tAccount a join @p p on a.sAccount like p.pattern);

delete from TicketTemplateColumnValue where TicketTemplateId in (select id from TicketTemplate t join @p p on t.Name like p.pattern);
delete from TicketTemplate where id in (select id from TicketTemplate t join @p p on t.Name like p.pattern);

delete from ArticleHdSection where ArticleId in (select iArticleId from tArticle a join @p p on a.sArticle like p.pattern);
delete from tArticle where iArticleId in (select iArticleId from tArticle a join @p p on a.sArticle like p.pattern);

delete from NewsHdSection where NewsId in (select id from News n join @p p on n.Subject like p.pattern);
delete from News where id in (select id from News n join @p p on n.Subject like p.pattern);",
                    new { patterns = SamplePatterns() }, scope.Transaction);
            }
        }

        /// <summary>
        /// Dapper runs the insert once per element of the array, giving two organizations created
        /// by personId. tAccount rows have no IsSample flag here and are removed by the suffix on
        /// sAccount.
        /// </summary>
        public void InsertOrganizations(int personId)
        {
            Log.Trace("{PersonId}", personId);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(
                    "insert into tAccount (sAccount, Web, dCreated, liCreatedPersonId) values (@name, @web, getutcdate(), @personId)",
                    new[]
                    {
                        new { name = Sample("Contoso"), web = "contoso.com", personId },
                        new { name = Sample("Bluegrid Systems"), web = "bluegridsystems.com", personId }
                    },
                    scope.Transaction);
            }
        }

        /// <summary>
        /// Dates the tickets' receipt, last action and initial acts at the backdated creation time the
        /// service gave each ticket.
        /// </summary>
        public void FixTickets(List<int> ticketIds, int personId)
        {
            // Setting IsSample here is what lets RemoveSampleData find these tickets and their
            // acts. Dapper expands @ticketIds into an IN list; an empty list matches no rows.
            Log.Trace("{PersonId}", personId);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
update tHdTicket set dHdTicketReceived = dHdTicket, LastActionDate = dHdTicket, IsSample = 1 where iHdTicketId in @ticketIds;
update tAct set dRecordCreated = dAct where liActHdTicketId in @ticketIds;",
                    new { ticketIds }, scope.Transaction);
            }
        }

        /// <summary>
        /// One insert per ProductNames entry, each returning its new id through scope_identity, so
        /// result index i is the id of ProductNames[i]. ToList runs every insert while the scope is
        /// still open; a lazy sequence would run them after the using block has disposed it.
        /// </summary>
        public List<int> InsertProducts()
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                return ProductNames.Select(name => scope.Connection.QuerySingle<int>(@"
insert into tblProduct (txtName, FullName, bolValid, dteTimeStamp) values (@name, @name, 1, getutcdate());
select cast(scope_identity() as int);",
                    new { name = Sample(name) }, scope.Transaction)).ToList();
            }
        }

        /// <summary>
        /// Pairs productIds by position with ProductNames and LicKindIds: index 3 becomes the
        /// licence "Visual Studio Code" plus the suffix with LicKindId 2, and any index past the
        /// eighth takes the product id as its name and LicKindId 1. Each licence has a count of 10
        /// and is created by personId; ToList again runs every insert inside the scope.
        /// </summary>
        public List<int> InsertLicenses(int personId, List<int> productIds)
        {
            Log.Trace("{PersonId}", personId);
            using (var scope = dbContext.GetScope())
            {
                return productIds.Select((productId, i) => scope.Connection.QuerySingle<int>(@"
insert into tblLicHist (txtLicName, lintProductId, LicKindId, LicenseCount, IsValid, dteDate, dteDateCreated, CreatedDate, Created, CreatedPersonId)
values (@name, @productId, @licKindId, @count, 1, getutcdate(), getutcdate(), getutcdate(), getutcdate(), @personId);
select cast(scope_identity() as int);",
                    new { name = Sample(ProductNames.ElementAtOrDefault(i) ?? productId.ToString()), productId, licKindId = i < LicKindIds.Length ? LicKindIds[i] : 1, count = 10, personId },
                    scope.Transaction)).ToList();
            }
        }

        public void InsertTicketTemplates()
        {
            // Both templates go to SampleSectionId with Planning 0; their suffixed names are what
            // InsertTicketTemplateColumns and RemoveSampleData look them up by.
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(
                    "insert into TicketTemplate (Name, Description, HdSectionId, Planning) values (@name, @description, @sectionId, 0)",
                    new[]
                    {
                        new { name = Sample("New employee onboarding"), description = "Accounts, computer and access for a new employee.", sectionId = SampleSectionId },
                        new { name = Sample("Printer out of toner"), description = "Toner replacement request.", sectionId = SampleSectionId }
                    },
                    scope.Transaction);
            }
        }

        /// <summary>
        /// Default title (sHdTicket) and description (mHdTicketNotice) of each sample template.
        /// </summary>
        public void InsertTicketTemplateColumns(int version)
        {
            // The cross join of the two templates with the two columns gives four rows. For the
            // title column the default is the template name with no HTML; for the description
            // column it is the description plus the version text, so version 5 gives "Toner
            // replacement request. (Mimerex 5)" and the same inside a <p> element. A template or
            // column that is not found contributes no rows.
            Log.Trace("{Version}", version);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
insert into TicketTemplateColumnValue (TicketTemplateId, ColumnId, DefaultValue, DefaultValueHtml)
select t.id, c.iColumnId, case c.sColumn when 'sHdTicket' then t.Name else t.Description + @versionText end,
    case c.sColumn when 'sHdTicket' then null else '<p>' + t.Description + @versionText + '</p>' end
from TicketTemplate t cross join tColumn c
where t.Name in @names and c.sColumn in ('sHdTicket', 'mHdTicketNotice')",
                    new { names = new[] { Sample("New employee onboarding"), Sample("Printer out of toner") }, versionText = $" (Mimerex {version})" },
                    scope.Transaction);
            }
        }

        public void InsertKnowledgeBase(int version)
        {
            // Both articles take the locale of the first tDb row and are published at insert time;
            // HtmlArticle is the plain text wrapped in <p>, and Order fixes their sequence as 1
            // and 2.
            Log.Trace("{Version}", version);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
insert into tArticle (sArticle, mArticleAnnotation, mArticle, HtmlArticle, LocaleId, [Order], Published, dArticleCreated, dArticleModified)
values (@name, @annotation, @text, '<p>' + @text + '</p>', (select top 1 iDbLocaleId from tDb), @order, getutcdate(), getutcdate(), getutcdate())",
                    new[]
                    {
                        new { name = Sample("How to reset your password"), annotation = "Password reset", text = $"Use the sign-in page's reset link (Mimerex {version}).", order = 1 },
                        new { name = Sample("Connecting to the office VPN"), annotation = "VPN", text = $"Install the VPN client from the portal (Mimerex {version}).", order = 2 }
                    },
                    scope.Transaction);
            }
        }

        public void InsertKnowledgeBaseSection()
        {
            // The inner join on tHdSection inserts nothing when section 2 does not exist;
            // otherwise each article found by its suffixed name gets one link.
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
insert into ArticleHdSection (ArticleId, SectionId)
select a.iArticleId, s.iHdSectionId from tArticle a join tHdSection s on s.iHdSectionId = @sectionId
where a.sArticle in @names",
                    new { sectionId = SampleSectionId, names = new[] { Sample("How to reset your password"), Sample("Connecting to the office VPN") } },
                    scope.Transaction);
            }
        }

        public void InsertNews(int version)
        {
            // Only the first item includes the version in its text; both are shown to requesters
            // and use the first tDb row's locale.
            Log.Trace("{Version}", version);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
insert into News (Subject, Text, HtmlText, CreatedDate, [Order], ShowToRequesters, LocaleId)
values (@subject, @text, '<p>' + @text + '</p>', getutcdate(), @order, 1, (select top 1 iDbLocaleId from tDb))",
                    new[]
                    {
                        new { subject = Sample("Welcome to the service desk"), text = $"Report your requests here (Mimerex {version}).", order = 1 },
                        new { subject = Sample("Planned server maintenance"), text = "The servers restart on Saturday night.", order = 2 }
                    },
                    scope.Transaction);
            }
        }

        public void InsertNewsSection()
        {
            // Same pattern as InsertKnowledgeBaseSection: news found by suffixed subject are
            // linked to SampleSectionId, and a missing section yields no rows.
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
insert into NewsHdSection (HdSectionId, NewsId)
select s.iHdSectionId, n.id from News n join tHdSection s on s.iHdSectionId = @sectionId
where n.Subject in @names",
                    new { sectionId = SampleSectionId, names = new[] { Sample("Welcome to the service desk"), Sample("Planned server maintenance") } },
                    scope.Transaction);
            }
        }
    }
}
