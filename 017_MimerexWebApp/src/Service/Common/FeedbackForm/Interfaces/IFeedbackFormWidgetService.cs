/*
 * Serves the feedback widget: cached form definitions, choosing a config for a request path,
 * person and role, cached per-person form state and role, state invalidation, and saving answers.
 */
using Mimerex.API.Common.Model.Feedback;
using Mimerex.WebApp.Models.Feedback;

namespace Mimerex.WebApp.Service.Common.FeedbackForm.Interfaces
{
    public interface IFeedbackFormWidgetService
    {
        List<FeedbackFormDefinition> GetCachedDefinitions();
        FeedbackFormConfig SelectForm(string requestPath, int personId, UserRoleInfo userRole);
        FeedbackFormConfig MapToConfig(FeedbackFormDefinition def);
        int? GetCachedUserFormState(int personId, Guid formId);
        UserRoleInfo GetCachedUserRole(int personId);
        void InvalidateUserFormState(int personId, Guid formId);
        /// <summary>
        /// Answers arrive as a read-only dictionary, so the interface gives the callee no way to
        /// change the caller's map.
        /// </summary>
        void SaveResponse(Guid formId, int personId, IReadOnlyDictionary<string, string> answers);
    }
}
