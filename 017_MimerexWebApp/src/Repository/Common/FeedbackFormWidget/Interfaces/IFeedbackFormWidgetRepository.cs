/*
 * Declares loading feedback form definitions and saving one person's answers as a JSON string for
 * a form Guid.
 */
using Mimerex.API.Common.Model.Database;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.Common.FeedbackFormWidget.Interfaces;

public interface IFeedbackFormWidgetRepository
{
    IEnumerable<FeedbackForm> LoadFormDefinitionsFromDb();

    void SaveResponse(Guid formId, int personId, string answersJson);
}
