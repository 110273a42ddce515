/*
 * Checks a deserialized feedback form definition in a fixed order and stops at the first failure,
 * returning false with a message in error; on success error is null. The order is: null
 * definition, empty id, time window, version string, URL regex, then each field in list order. A
 * missing Url, Ui or field list is not an error.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Mimerex.API.Common.Model.Feedback;

public static class FeedbackFormValidator
{
    /// <summary>
    /// Case-insensitive, so "dropdown" or "RATING5" pass the type check.
    /// </summary>
    private static readonly HashSet<string> AllowedFieldTypes = new HashSet<string>(
        StringComparer.OrdinalIgnoreCase)
    {
        "TextInput", "TextArea", "DropDown", "Checkbox", "Rating5"
    };

    public static bool TryValidate(FeedbackFormDefinition definition, out string error)
    {
        if (definition == null)
        {
            error = "Form definition is null.";
            return false;
        }

        if (definition.Id == Guid.Empty)
        {
            error = "Missing or empty id.";
            return false;
        }

        // Equal times fail too: a window from 10:00 to 10:00 is rejected.
        if (definition.ToUtc <= definition.FromUtc)
        {
            error = "ToUtc must be greater than FromUtc.";
            return false;
        }

        if (!string.IsNullOrWhiteSpace(definition.FromMimerexVersion) &&
            !Version.TryParse(definition.FromMimerexVersion, out _))
        {
            error = "Invalid FromMimerexVersion '" + definition.FromMimerexVersion + "'.";
            return false;
        }

        // Url may be null; the null-conditional read turns a missing section into a null pattern,
        // which is then skipped.
        string pattern = definition.Url?.Pattern;
        if (!string.IsNullOrEmpty(pattern) && !IsValidRegex(pattern))
        {
            error = "Invalid URL regex '" + pattern + "'.";
            return false;
        }

        List<FeedbackFormField> fields = definition.Ui?.Fields;
        if (fields != null && fields.Count > 0)
        {
            HashSet<string> seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (FeedbackFormField field in fields)
            {
                // Add returns false for a second name differing only in case, e.g. "Score" then
                // "score", so duplicates fail in the same test as a null field or a blank name.
                if (field == null || string.IsNullOrWhiteSpace(field.Name) ||
                    !seenNames.Add(field.Name))
                {
                    error = "Missing or duplicate field name.";
                    return false;
                }

                if (string.IsNullOrWhiteSpace(field.Type) ||
                    !AllowedFieldTypes.Contains(field.Type))
                {
                    error = $"Field '{field.Name}' has unsupported type '{field.Type}'.";
                    return false;
                }

                bool isDropDown = string.Equals(field.Type, "DropDown",
                    StringComparison.OrdinalIgnoreCase);
                bool hasOptions = field.Options != null && field.Options.Count > 0;
                // Fails both ways: a DropDown without options and a Checkbox with options each
                // give this error.
                if (isDropDown != hasOptions)
                {
                    error = "Field '" + field.Name + "' " +
                        "options must be present only for DropDown.";
                    return false;
                }
            }
        }

        error = null;
        return true;
    }

    private static bool IsValidRegex(string pattern)
    {
        try
        {
            // Matching an empty string forces the pattern to be parsed; a malformed pattern throws
            // ArgumentException, which maps to false.
            Regex.Match(string.Empty, pattern);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
}
