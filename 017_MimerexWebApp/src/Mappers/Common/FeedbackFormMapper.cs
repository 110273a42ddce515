/*
 * Builds widget view models for feedback form configuration and for individual fields, with
 * generated Mapperly bodies that copy same-named members. A null source gives a null result.
 */
using Mimerex.WebApp.Models.Feedback;
using Mimerex.WebApp.ViewModels.Common.FeedbackForm.Widget;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.Common;

[Mapper(
    PropertyNameMappingStrategy = PropertyNameMappingStrategy.CaseInsensitive)]
internal static partial class FeedbackFormMapper
{
    public static partial FeedbackFormConfigViewModel? ToFeedbackFormConfigViewModel(
        this FeedbackFormConfig? source);

    public static partial FeedbackFieldViewModel? ToFeedbackFieldViewModel(
        this FeedbackField? source);
}
