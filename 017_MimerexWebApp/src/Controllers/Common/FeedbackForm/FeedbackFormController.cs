/*
 * Serves a signed-in user the feedback form chosen for the current path, stores what they submit,
 * and records whether the form was seen, minimised or dismissed. The form is picked from the
 * user's cached role and path, and the per-user form state is kept as a profile value whose name
 * comes from MakeProfileName. Submit and SetState both write that profile value and then
 * invalidate the cached form state for that person and form. Widget reads that cached state to
 * decide whether the form opens minimised.
 */
using System.Security.Claims;

using Mimerex.API.Common;
using Mimerex.API.Common.Model.Feedback;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Feedback;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Service.Common.FeedbackForm.Interfaces;
using Mimerex.WebApp.Shared.Enums;
using Mimerex.WebApp.ViewModels.Common.FeedbackForm.Widget;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Mimerex.WebApp.Controllers.Common.FeedbackForm;

public class FeedbackFormController : Mimerex.WebApp.Infrastructure.Controller
{
    /// <summary>
    /// Profile value names are this prefix, an underscore and the form id.
    /// </summary>
    private const string ProfilePrefix = "FeedbackFormState";
    private readonly IFeedbackFormWidgetService _feedbackService;
    private readonly ILogger<FeedbackFormController> _logger;
    private readonly IProfileValueService _profileValueService;

    public FeedbackFormController(
        IFeedbackFormWidgetService feedbackService,
        ILogger<FeedbackFormController> logger,
        IProfileValueService profileValueService)
        : base("tickets", AppIds.SD)
    {
        _feedbackService = feedbackService;
        _logger = logger;
        _profileValueService = profileValueService;
    }

    [HttpGet]
    public async Task<IActionResult> Widget(string path)
    {
        // Anonymous requests get empty content, so the page shows no widget rather than an error.
        if (HttpContext?.User?.Identity?.IsAuthenticated != true)
            return Content(string.Empty);

        if (DbProperty.CustomerFeedback_Disable)
            return Content(string.Empty);

        int personId = PersonPrincipal.CurrentPersonId;
        string currentPath = path ?? string.Empty;
        UserRoleInfo roleInfo = _feedbackService.GetCachedUserRole(personId);
        // A null config means no form applies to this path and user, which also ends in empty
        // content.
        FeedbackFormConfig config = _feedbackService.SelectForm(currentPath, personId, roleInfo);

        if (config == null)
            return Content(string.Empty);

        // Only a saved Minimized state starts the widget collapsed; no saved value or any other
        // state starts it open.
        int? savedState = _feedbackService.GetCachedUserFormState(personId, config.FormId);
        FeedbackWidgetViewModel widgetViewModel = new()
        {
            Config = config.ToFeedbackFormConfigViewModel(),
            StartMinimized = savedState == (int)FeedbackFormState.Minimized
        };
        // Seeds an empty value for each named field so every input has a key to bind to; fields
        // without a name are skipped.
        foreach (FeedbackFieldViewModel feedbackField in widgetViewModel.Config.Fields.Where(f => !string.IsNullOrEmpty(f.Name)))
            widgetViewModel.Values[feedbackField.Name] = string.Empty;

        return PartialView("~/Views/Common/FeedbackForm/Widget.cshtml", widgetViewModel);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Submit(Guid formId, FeedbackWidgetViewModel model)
    {
        int personId = PersonPrincipal.CurrentPersonId;
        // The form is looked up again from the server-side definitions by id, so the field list
        // comes from the definition rather than from the posted model.
        FeedbackFormConfig definition = _feedbackService.GetCachedDefinitions()
            .Where(def => def.Id == formId)
            .Select(_feedbackService.MapToConfig)
            .FirstOrDefault();
        if (definition == null || definition.Fields == null)
            return BadRequest();

        // Keys ignore case, so a posted value for "Comment" fills a field named "comment".
        Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);
        foreach (Mimerex.WebApp.Models.Feedback.FeedbackField feedbackField in definition.Fields)
        {
            if (string.IsNullOrEmpty(feedbackField.Name))
                continue;

            // Only fields of the definition are kept; a field missing from the post, or posted as
            // null, is stored as an empty string, and posted keys outside the definition are
            // ignored.
            values[feedbackField.Name] = model?.Values != null && model.Values.TryGetValue(feedbackField.Name, out string value) ? value ?? string.Empty : string.Empty;
        }

        try
        {
            _feedbackService.SaveResponse(definition.FormId, personId, values);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save feedback response for form {FormId}, person {PersonId}", definition.FormId, personId);
        }

        _profileValueService.InsertOrUpdate(personId, MakeProfileName(definition.FormId), null, (int)FeedbackFormState.Seen);

        _feedbackService.InvalidateUserFormState(personId, definition.FormId);

        return Content(string.Empty);
    }

    [HttpPost]
    public async Task<IActionResult> SetState(Guid formId, FeedbackFormState? state)
    {
        int personId = PersonPrincipal.CurrentPersonId;

        // A null state deletes the profile value instead of storing one.
        if (state.HasValue)
            _profileValueService.InsertOrUpdate(personId, MakeProfileName(formId), null, (int)state.Value);
        else
            _profileValueService.Delete(MakeProfileName(formId), null, personId);

        _feedbackService.InvalidateUserFormState(personId, formId);

        // Cancelled gets empty content, while every other state gets a plain 200.
        if (state == FeedbackFormState.Cancelled)
            return Content(string.Empty);

        return Ok();
    }

    private static string MakeProfileName(Guid formId)
        => $"{ProfilePrefix}_{formId}";
}
