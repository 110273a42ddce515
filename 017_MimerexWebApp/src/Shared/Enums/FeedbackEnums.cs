/*
 * Defines the kinds of feedback form field, whose display names come from localized resources, and
 * the states a feedback form can be in.
 */
using Mimerex.WebApp.Resources;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Shared.Enums;

public enum FeedbackFieldType
{
    /// <summary>
    /// Each Display attribute looks up its Name key on Localization, so renaming a resource entry
    /// breaks the label; TextInput has no explicit value and so is 0.
    /// </summary>
    [Display(Name = nameof(Localization.FeedbackText), ResourceType = typeof(Localization))]
    TextInput,

    [Display(Name = nameof(Localization.FeedbackTextArea), ResourceType = typeof(Localization))]
    TextArea,

    [Display(Name = nameof(Localization.FeedbackRating5), ResourceType = typeof(Localization))]
    Rating5,

    [Display(Name = nameof(Localization.FeedbackDropdown), ResourceType = typeof(Localization))]
    Dropdown,

    [Display(Name = nameof(Localization.FeedbackCheckbox), ResourceType = typeof(Localization))]
    Checkbox
}

public enum FeedbackFormState
{
    /// <summary>
    /// Numbering starts at 1, so a default 0 matches no state.
    /// </summary>
    Submitted = 1,
    Cancelled,
    Minimized,
    Seen
}
