/*
 * Looks up a ticket by its feedback link id and maps four of its columns onto a model that has the
 * ticket's shape.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class FeedbackModel : tHdTicket
    {
        public FeedbackModel()
        {
        }

        public static FeedbackModel GetTicket(string id)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                try { 
                    // SingleOrDefault returns null when no row matches. When more than one row
                    // matches it throws, which ends in the catch below like any other exception.
                    var q = scope.Connection.Query<FeedbackModel>(@"select iHdTicketId,sHdTicket,liHdTicketHdSectionId, liHdTicketUserPersonId from dbo.tHdTicket where FeedbackLinkId = @feedbackid", new { feedbackid = id }, scope.Transaction).SingleOrDefault();
                    return q;
                } catch(System.Exception) {
                    // On any failure the caller gets a placeholder with ticket id 0 and an empty
                    // title instead of an exception.
                    FeedbackModel q = new FeedbackModel();
                    q.iHdTicketId = 0;
                    q.sHdTicket = "";
                    return q;
                }
            }
        }

    }
}
