/*
 * Builds the rows of a user-or-group suggestion list. Suggest runs a single SQL batch that fills a
 * temp table from spPersonSearch and then unions the matching persons with the roles whose name
 * contains the pattern, returning dynamic rows. GetSuggestions turns two sequences of dynamic
 * rows, solver groups and exceptional solver groups, into models through GetSuggestion. Both loops
 * share one set of Ids, so each Id yields at most one row. An Expand header row is inserted before
 * the exceptional section whenever any exceptional rows remain after filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dapper;

using Mimerex.API.SD.Model;

using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.API.Common;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Rights
{

    public partial class SuggestUserOrGroupModel
    {
        /// <summary>
        /// Used as the key for de-duplication in GetSuggestions; the exceptional section header row
        /// carries -1.
        /// </summary>
        public int Id { get; set; }

        public string PersonPortraitHash { get; set; }
        public string Section { get; set; }
        public PortraitModel Portrait { get; set; }

        public string Name { get; set; }
        public string Organization { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Only the parameterized constructor assigns this.
        /// </summary>
        public string Email { get; private set; }
        public string ClassName { get; set; }
        public string Tenant { get; set; }

        public string NameWithEmail => new EmailModel(Email, Name).ToString();
        /// <summary>
        /// Portrait is only assigned by the parameterized constructor, so an instance built with
        /// the parameterless one has no Portrait here.
        /// </summary>
        public string PortraitHtml => Portrait.GetHtml();

        public bool IsPerson { get; set; }

        public SuggestionRowType RowType { get; set; } = SuggestionRowType.Result;

        public SuggestUserOrGroupModel() { }

        public SuggestUserOrGroupModel(
            int id,
            string name, string organization, string portraitHash, string email, string description,
            bool isPerson, bool isMainGroup = false, string tenant = null
        )
        {
            Name = name;
            Id = id;
            // Blank or whitespace organizations are stored as an empty string rather than null.
            Organization = string.IsNullOrWhiteSpace(organization) ? string.Empty : organization;
            Email = email;
            // The portrait is shown only when a hash was supplied, and it is keyed by the row id,
            // not by the hash itself.
            Portrait = new PortraitModel(name: name, shouldShow: !string.IsNullOrEmpty(portraitHash), portraitId: id,
                portraitSize: PortraitModel.PortraitSizeEnum.S, isPerson: isPerson);
            IsPerson = isPerson;
            Description = string.IsNullOrWhiteSpace(description) ? string.Empty : description;
            // Tenant is kept only for groups; for persons it stays null.
            if (!isPerson)
                Tenant = tenant;
        }

        /// <summary>
        /// Returns at most max rows that mix persons and roles; persons are ranked by
        /// spPersonSearch, which is asked for up to 100 results.
        /// </summary>
        public static IEnumerable<dynamic> Suggest(string pattern = "", string where = null, int? personId = null, bool suggestAllGroups = false)
        {
            int max = 50;

            using var connectionScope = ConnectionScope.Get();
            // Only the join text is interpolated, and it is chosen from two fixed strings. Without
            // suggestAllGroups, only roles that personId belongs to are returned. UNION removes
            // identical rows. The role filter is case- and accent-insensitive, and an empty
            // pattern gives '%%', which matches every role.
            var query = $@"CREATE TABLE #SuggestSharedViewRecipients
                (
                    PersonId INT,
                    PersonEmail NVARCHAR(255),
                    PersonEmail2 NVARCHAR(255),
                    DisplayLine1 NVARCHAR(MAX),
                    DisplayLine2 NVARCHAR(MAX),
                    DisplaySingleLine NVARCHAR(MAX),

                    [Order] int IDENTITY
                )

                INSERT INTO #SuggestSharedViewRecipients
                exec spPersonSearch @pattern, NULL, 0, @personId, @where, @top = 100, @onlyCustomizableUsers = 1, @rightLimitationPersonId = @personId

                select top {max} * from (
                    select
                        p.iPersonId as RecipientId,
                        p.sPerson as RecipientName,
                        convert(bit, 1) as IsPerson,
                        a.sAccount as AccountName,
                        p.sPersonDepartment as PersonDepartment,
                        p.sPersonPhone as PersonPhone1,
                        p.Phone2 as PersonPhone2,
                        p.PersonPortraitHash,
		                NULL as Description,
                        t.[Name] as Tenant
	                    from #SuggestSharedViewRecipients r
	                    join tPerson p on r.PersonId=p.iPersonId
	                    left join tAccount a on p.liAccountId=a.iAccountId
                        left join AzureAdTenant t on p.AzureAdTenantId=t.id
	                union
	                select
		                r.iRoleId as RecipientId,
		                r.sRole as RecipientName,
		                convert(bit, 0) as IsPerson,
		                NULL as AccountName,
		                NULL as PersonDepartment,
		                NULL PersonPhone1,
		                NULL PersonPhone2,
                        NULL as PersonPortraitHash,
		                r.sDesc as Description,
                        t.[Name] as Tenant
	                from tRole r
	                {(suggestAllGroups ? string.Empty : "join tRolePerson rp on r.iRoleId=rp.liRolePersonRoleId and rp.liRolePersonPersonId=@personId")}
                    left join AzureAdTenant t on r.AzureAdTenantId=t.id
	                where r.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
	            ) recip";

            // pattern, personId and where reach SQL as Dapper parameters, not as text.
            var queryData = new
            {
                pattern,
                personId,
                where
            };
            // Dapper buffers the results by default, so the rows are read before the connection
            // scope is disposed.
            return connectionScope.Connection.Query(query, queryData, connectionScope.Transaction);
        }

        public static List<SuggestUserOrGroupModel> GetSuggestions(IEnumerable<dynamic> solverGroups, IEnumerable<dynamic> exceptionalSolverGroups, bool isMainGroupShowed = false)
        {
            List<SuggestUserOrGroupModel> suggestions = new List<SuggestUserOrGroupModel>();

            // Shared by both loops, so a group already listed as a solver group is not repeated
            // among the exceptional ones.
            HashSet<int> ids = new HashSet<int>();
            int max = 50;
            // Tenant names are shown only when more than one tenant exists.
            bool showTenant = MSEntraTenant.GetAll().Count() > 1;
            if (solverGroups != null)
            {
                // Only the first max rows are considered; any duplicate Ids among them are
                // skipped.
                foreach (dynamic solverGroup in solverGroups.Take(max))
                {
                    if (!ids.Contains(solverGroup.Id))
                    {
                        suggestions.Add(GetSuggestion(solverGroup, showTenant: showTenant));
                        ids.Add(solverGroup.Id);
                    }
                }
            }

            // Lazily drops exceptional groups whose Id appears in the first max solver groups. For
            // example, solver Ids {3,5} and exceptional Ids {5,8} leave only 8. A null
            // solverGroups keeps every row.
            exceptionalSolverGroups = exceptionalSolverGroups?.Where(exg => solverGroups == null || solverGroups.Take(max).All(sg => sg.Id != exg.Id));

            if (exceptionalSolverGroups is not null && exceptionalSolverGroups.Any())
            {

                suggestions.Add(new SuggestUserOrGroupModel(-1, Localization.ExceptionalSolverGroups, null, null, null, null, false, false)
                {
                    RowType = SuggestionRowType.Expand,
                    Section = "exceptional",
                    ClassName = ((solverGroups != null && solverGroups.Any()) || isMainGroupShowed) ? "add-border-top" : "",
                });

                foreach (dynamic exceptionalSolverGroup in exceptionalSolverGroups.Take(max))
                {
                    // Still needed, because the exceptional list itself may repeat an Id.
                    if (!ids.Contains(exceptionalSolverGroup.Id))
                    {
                        suggestions.Add(GetSuggestion(exceptionalSolverGroup, "exceptional", showTenant: showTenant));
                        ids.Add(exceptionalSolverGroup.Id);
                    }

                }
            }

            return suggestions;
        }

        public static SuggestUserOrGroupModel GetSuggestion(dynamic data, string section = null, bool showTenant = false)
        {
            // PersonEmail2 is used when PersonEmail is blank. The portrait hash is passed only for
            // persons.
            var suggestion = new SuggestUserOrGroupModel(
                data.Id,
                data.DisplayLine1,
                string.Empty,
                data.IsPerson ? data.PersonPortraitHash : null,
                string.IsNullOrWhiteSpace(data.PersonEmail) ? data.PersonEmail2 : data.PersonEmail,
                string.Empty,
                data.IsPerson,
                false,
                showTenant ? data.Tenant : null
            )
            {
                Section = section ?? string.Empty
            };

            // Persons without a tenant take DisplayLine2 as their Organization. Groups and persons
            // with a tenant instead show their Description, which is also copied into
            // Organization; blank values become an empty string.
            if (string.IsNullOrEmpty(data.Tenant) && data.IsPerson)
            {
                suggestion.Organization = string.IsNullOrWhiteSpace(data.DisplayLine2) ? string.Empty : data.DisplayLine2;
            }
            else
            {
                suggestion.Description = string.IsNullOrWhiteSpace(data.Description) ? string.Empty : data.Description;
                suggestion.Organization = suggestion.Description;
            }

            return suggestion;
        }
    }
}
