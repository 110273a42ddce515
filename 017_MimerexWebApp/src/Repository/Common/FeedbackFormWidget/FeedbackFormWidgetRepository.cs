/*
 * Reads every feedback form definition and stores submitted answers as a JSON string. Each call
 * opens its own ConnectionScope and uses its transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.FeedbackFormWidget.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.Common.FeedbackFormWidget;

public class FeedbackFormWidgetRepository : IFeedbackFormWidgetRepository
{
    /// <summary>
    /// ToList materializes all rows before the scope is disposed, so callers can enumerate the
    /// result without an open connection.
    /// </summary>
    public IEnumerable<FeedbackForm> LoadFormDefinitionsFromDb()
    {
        using (var scope = ConnectionScope.Get())
        {
            string query = @"SELECT * FROM dbo.FeedbackForm";
            return scope.Connection
                .Query<FeedbackForm>(query, transaction: scope.Transaction)
                .ToList();
        }
    }

    /// <summary>
    /// SubmittedDate is taken from the application clock in UTC at the time of the call. The
    /// answers are stored exactly as the JSON text passed in.
    /// </summary>
    public void SaveResponse(Guid formId, int personId, string answersJson)
    {
        using (var scope = ConnectionScope.Get())
        {
            string query = @"INSERT INTO dbo.FeedbackResponse (FormGuid, PersonId, SubmittedDate, AnswersJson)
              VALUES (@FormGuid, @PersonId, @SubmittedDate, @AnswersJson)";
            scope.Connection.Execute(query, new
            {
                FormGuid = formId,
                PersonId = personId,
                SubmittedDate = DateTime.UtcNow,
                AnswersJson = answersJson
            }, scope.Transaction);
        }
    }
}
