/*
 * Backs the form that sends a news item by email. Building it with a news id loads
 * ShowToRequesters and counts how many eligible requesters and team members the item's sections
 * reach. Execute then records each typed recipient address for the current person, stamps the news
 * as last sent, and hands the chosen audience flags and recipient text to the send API.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using System;
using Db = Mimerex.WebApp.Models.Database;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Mimerex.WebApp.Resources;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models
{
    public class NewsSendModel
    {
        [Display(Name = "SelectedSectionRequesters", ResourceType = typeof(Localization))]
        public bool SectionRequesters { get; set; }
        [Display(Name = "SelectedSectionTeamMembers", ResourceType = typeof(Localization))]
        public bool SectionTeam { get; set; }
        [Display(Name = "SelectedRecipients", ResourceType = typeof(Localization))]
        public bool SpecificRecipients { get; set; }
        public string Recipients { get; set; }
        public int NewsId { get; set; }
        public int SectionRequestersCount { get; set; }
        public int SectionTeamMembersCount { get; set; }

        public bool ShowToRequesters { get; set; }

        public bool Popup { get; set; }

        /// <summary>
        /// Clears all choices first. The requester count is queried only when the news is shown to
        /// requesters; otherwise it stays 0. The team member count is always queried.
        /// </summary>
        public NewsSendModel(int newsId)
        {
            this.SectionTeam = SpecificRecipients = SectionRequesters = false;
            this.Recipients = string.Empty;
            this.NewsId = newsId;
            this.ShowToRequesters = Db.News.GetById(newsId).ShowToRequesters;
            if (this.ShowToRequesters)
            {
                this.SectionRequestersCount = GetSectionRequestersCount();
            }
            this.SectionTeamMembersCount = GetSectionTeamMembersCount();
            this.Popup = false;
        }

        /// <summary>
        /// Leaves the choice flags false and both counts 0; only Popup is set explicitly.
        /// </summary>
        public NewsSendModel()
        {
            this.Popup = false;
        }

        /// <summary>
        /// The outer query reads NewsHdSection for this news item. If the item has no section rows,
        /// no row comes back and FirstOrDefault yields 0. The CASE does not depend on the outer
        /// row, so TOP 1 picks the same value whichever row it takes. A null HdSectionId row makes
        /// the item global and counts people with SLA access to any section. Otherwise only people
        /// with access to the linked sections are counted. In both cases, people must be not
        /// removed, not disabled, not hidden, have PersonBehaviorId 1, and have an email.
        /// </summary>
        private int GetSectionRequestersCount()
        {
            int cnt = 0;
            using (var scope = ConnectionScope.Get())
            {
                cnt = scope.Connection.Query<int>(@"select top 1
	case when (select top 1 1 from NewsHdSection where NewsId = @NewsId and HdSectionId IS NULL) = 1 then
	(
		select count(distinct p.iPersonId) 
		from vSlaAccess vsa
		inner join tPerson p on p.iPersonId = vsa.liSlaAccessPersonId
		where p.dPersonRemoved is null 
		and p.bPersonAccountDisabled = 0 
		and p.bHidden = 0 
		and p.PersonBehaviorId = 1 
		and p.sPersonEmail is not null
	)
	else
	(
		select count (distinct p.iPersonId)
		from NewsHdSection n
		inner join vSlaAccess vsa on vsa.liSlaAccessHdSectionId = n.HdSectionId
		left join tPerson p on p.iPersonId = vsa.liSlaAccessPersonId
		where n.NewsId = @NewsId
		and p.dPersonRemoved is null 
		and p.bPersonAccountDisabled = 0 
		and p.bHidden = 0 
		and p.PersonBehaviorId = 1 
		and p.sPersonEmail is not null
	) 
	end	as cnt
from NewsHdSection n
where n.NewsId = @NewsId", new { NewsId=NewsId }, scope.Transaction).FirstOrDefault();
            }
            return cnt;
        }

        /// <summary>
        /// Works like the requester count, but counts distinct managers, operators and solvers of
        /// non-removed sections: all sections for global news, only the linked ones otherwise.
        /// UNION ALL can repeat a person, but count(distinct) collapses the repeats, so someone
        /// holding several roles is counted once.
        /// </summary>
        private int GetSectionTeamMembersCount()
        {
            int cnt = 0;
            using (var scope = ConnectionScope.Get())
            {

                cnt = scope.Connection.Query<int>(@"select top 1
	case when (select top 1 1 from NewsHdSection where NewsId = @NewsId and HdSectionId IS NULL) = 1 then
	(
		select count(distinct p.iPersonId) as cnt
		from (
			select PersonId as PersonId
			from HdSectionManager sm
			inner join tHdSection s on s.iHdSectionId = sm.HdSectionId
			where s.dHdSectionRemoved is null
			union all
			select PersonId as PersonId
			from vHdSectionOperator so
			inner join tHdSection s on s.iHdSectionId = so.HdSectionId
			where s.dHdSectionRemoved is null
			union all
			select PersonId as PersonId
			from HdSectionSolver ss
			inner join tHdSection s on s.iHdSectionId = ss.HdSectionId
			where s.dHdSectionRemoved is null
		) st
		left join tPerson p on  p.iPersonId = st.PersonId
		where p.dPersonRemoved is null 
		and p.bPersonAccountDisabled = 0 
		and p.bHidden = 0 
		and p.PersonBehaviorId = 1 
		and p.sPersonEmail is not null
	)
	else
	(
		select count(distinct p.iPersonId) as cnt
		from (
			select PersonId as PersonId
			from HdSectionManager sm
			inner join NewsHdSection n on n.HdSectionId = sm.HdSectionId
			inner join tHdSection s on s.iHdSectionId = sm.HdSectionId
			where n.NewsId = @NewsId and s.dHdSectionRemoved is null
			union all
			select PersonId as PersonId
			from vHdSectionOperator so
			inner join NewsHdSection n on n.HdSectionId = so.HdSectionId
			inner join tHdSection s on s.iHdSectionId = so.HdSectionId
			where n.NewsId = @NewsId and s.dHdSectionRemoved is null
			union all
			select PersonId as PersonId
			from HdSectionSolver ss
			inner join NewsHdSection n on n.HdSectionId = ss.HdSectionId
			inner join tHdSection s on s.iHdSectionId = ss.HdSectionId
			where n.NewsId = @NewsId and s.dHdSectionRemoved is null
		) st
		left join tPerson p on  p.iPersonId = st.PersonId
		where p.dPersonRemoved is null 
		and p.bPersonAccountDisabled = 0 
		and p.bHidden = 0 
		and p.PersonBehaviorId = 1 
		and p.sPersonEmail is not null
	)
	end	as cnt
from NewsHdSection n
where n.NewsId = @NewsId", new { NewsId = NewsId }, scope.Transaction).FirstOrDefault();
            }
            return cnt;
        }

        /// <summary>
        /// Each address parsed from Recipients is stored through spInsertToPersonEmailUsage for the
        /// current person, within the scope's transaction. After that, the news is stamped as last
        /// sent, and only then is the send API called with the flags and the unparsed Recipients
        /// text.
        /// </summary>
        public void Execute()
        {
            using (var scope = ConnectionScope.Get())
            {
                if (!String.IsNullOrEmpty(Recipients))
                {
                    List<EmailModel> personEmails = new List<EmailModel>();
                    // Only the first item of the ParseMulti result, the parsed address list, is
                    // used.
                    personEmails = API.SD.Message.ParseMulti(Recipients, true).Item1;
                    foreach(EmailModel mail in personEmails)
                    {
                        scope.Connection.Query(
                            "spInsertToPersonEmailUsage",
                            new
                            {
                                personId = PersonPrincipal.CurrentPersonId,
                                personEmail = mail.Address
                            },
                            scope.Transaction, commandType: System.Data.CommandType.StoredProcedure);
                    }
                }
                Db.News.UpdateLastSend(NewsId);
                API.SD.News.Send(NewsId, SectionRequesters, SectionTeam, Recipients);
            }
        }
    }
}
