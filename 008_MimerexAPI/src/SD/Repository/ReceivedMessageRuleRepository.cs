/*
 * Loads the rules applied to received messages, mapping their columns onto RuleSection properties
 * with SQL aliases, in the order stored in OrderNum.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Mimerex.API.SD.Model.ReceivedMessageRule;

namespace Mimerex.API.SD.Repository
{
    internal class ReceivedMessageRuleRepository : RepositoryBase, IReceivedMessageRuleRepository
    {
        public ReceivedMessageRuleRepository(IDbContext dbContext) 
            : base(dbContext)
        {
        }

        public IEnumerable<RuleSection> GetAllOrdered()
        {
            Log.Trace("");
            
            using var scope = dbContext.GetScope();

            // The left join keeps rules that move no request to a section, leaving
            // ChangeSectionFullName null for them. Aliases must match the RuleSection property
            // names for Dapper to fill them. The result is buffered so it is read fully before the
            // scope is disposed.
            return scope.Connection.Query<RuleSection>(@"
                    SELECT 
                        RuleName as Name,
                        SubjectCondition as SubjectFragment,
                        BodyCondition as BodyFragment,
                        SenderCondition as FromFragment,
                        ReceiverCondition as ToFragment,
                        SendMessage,
                        MailTo as SendMessageTo,
                        MailSubject as SendMessageSubject,
                        MailText as SendMessageBody,
                        MoveRequestToService as ChangeSection,
                        sHdSection as ChangeSectionFullName,
                        MoveToSectionId as ChangeSectionId,
                        ResolveRequest as CloseHdTicket,
                        DeleteRequest as RemoveHdTicket
                    FROM ReceivedMessageRule r 
                    LEFT JOIN tHdSection s ON s.iHdSectionId = r.MoveToSectionId
                    ORDER BY OrderNum",
                    new { },
                    scope.Transaction,
                    buffered: true);
        }
    }
}
