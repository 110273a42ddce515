using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.Models.Feedback;

/// <summary>
/// A feedback form as the widget shows it, made from a stored form definition: its id, the UTC
/// window it is offered in, the address pattern it shows on, its texts and fields.
/// </summary>
public class FeedbackFormConfig
{
    public Guid FormId { get; set; }

    public DateTime From { get; set; }

    public DateTime To { get; set; }

    public string? UrlRegex { get; set; }

    public string Title { get; set; }

    public string? Description { get; set; }

    public string? SubmitText { get; set; }

    public string? CancelText { get; set; }

    public List<FeedbackField> Fields { get; set; } = new List<FeedbackField>();
}

/// <summary>
/// One field of a feedback form.
/// </summary>
public class FeedbackField
{
    public string Name { get; set; }

    public string Label { get; set; }

    public FeedbackFieldType Type { get; set; }

    public bool Required { get; set; }

    public List<string> Options { get; set; }
}
