/*
 * Loads the rules applied to received messages, in their configured order, as RuleSection objects.
 * Each rule carries its match fragments for subject, body, sender and receiver, an optional reply
 * message, and the actions to move, close or remove the ticket. The target section's name is
 * joined in for display.
 */
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.API.SD.Model.ReceivedMessageRule;
using Mimerex.API.SD.Repository.Interface;
using Mimerex.Context.DB;
using Dapper;
using System.Collections.Generic;

namespace Mimerex.API.SD.Repository.Implementation;

internal class ReceivedMessageRuleRepository : RepositoryBase, IReceivedMessageRuleRepository
{
    public ReceivedMessageRuleRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Aliases each column to the matching RuleSection property so Dapper can map it. The left join
    /// keeps a rule whose MoveToSectionId matches no section, giving it a null
    /// ChangeSectionFullName, and the rows are sorted by OrderNum.
    /// </summary>
    public IEnumerable<RuleSection> GetAllOrdered()
    {
        Log.Trace("");
        using (var connScope = dbContext.GetScope())
        {
            var model = connScope.Connection.Query<RuleSection>(@"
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
                    ORDER BY OrderNum", new { }, transaction: connScope.Transaction, buffered: true);
            return model;
        }
    }
}
