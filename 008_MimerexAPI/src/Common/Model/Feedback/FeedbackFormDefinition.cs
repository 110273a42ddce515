/*
 * Describes a feedback form as read from JSON: an id, a minimum version, a UTC time window, an
 * optional URL regex, an audience and the UI with its fields. System.Text.Json maps the camelCase
 * names in JsonPropertyName onto these properties, and FeedbackFormValidator.TryValidate then
 * checks the resulting object tree before it is used.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Mimerex.API.Common.Model.Feedback;

public class FeedbackFormDefinition
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// May be null or blank; otherwise TryValidate requires it to parse as System.Version, e.g.
    /// "5.2.1".
    /// </summary>
    [JsonPropertyName("fromMimerexVersion")]
    public string FromMimerexVersion { get; set; }

    [JsonPropertyName("fromUtc")]
    public DateTime FromUtc { get; set; }

    /// <summary>
    /// Must be strictly later than FromUtc, or TryValidate rejects the form.
    /// </summary>
    [JsonPropertyName("toUtc")]
    public DateTime ToUtc { get; set; }

    [JsonPropertyName("url")]
    public FeedbackFormUrl Url { get; set; }

    [JsonPropertyName("audience")]
    public FeedbackFormAudience Audience { get; set; }

    [JsonPropertyName("ui")]
    public FeedbackFormUi Ui { get; set; }
}

public class FeedbackFormUrl
{
    /// <summary>
    /// A regular expression; a null or empty pattern skips the regex check in TryValidate.
    /// </summary>
    [JsonPropertyName("pattern")]
    public string Pattern { get; set; }
}

public class FeedbackFormAudience
{
    [JsonPropertyName("roleBehaviorIds")]
    public List<int> RoleBehaviorIds { get; set; }

    [JsonPropertyName("onlyRequester")]
    public int OnlyRequester { get; set; }

    [JsonPropertyName("solverOnAnyService")]
    public int SolverOnAnyService { get; set; }

    [JsonPropertyName("requiredModules")]
    public List<string> RequiredModules { get; set; }
}

public class FeedbackFormUi
{
    [JsonPropertyName("title")]
    public string Title { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    [JsonPropertyName("submitText")]
    public string SubmitText { get; set; }

    [JsonPropertyName("cancelText")]
    public string CancelText { get; set; }

    [JsonPropertyName("fields")]
    public List<FeedbackFormField> Fields { get; set; }
}

public class FeedbackFormField
{
    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Compared case-insensitively against TextInput, TextArea, DropDown, Checkbox and Rating5 by
    /// the validator.
    /// </summary>
    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("label")]
    public string Label { get; set; }

    [JsonPropertyName("required")]
    public bool Required { get; set; }

    /// <summary>
    /// Must hold at least one entry for a DropDown field and be null or empty for every other type.
    /// </summary>
    [JsonPropertyName("options")]
    public List<string> Options { get; set; }
}
