/*
 * Describes a feedback widget: its form configuration, its field list, any prefilled values, and
 * whether it opens minimized. Each field has a name, a label, a FeedbackFieldType, a required flag
 * and an optional list of options.
 */
using Mimerex.WebApp.Shared.Enums;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Common.FeedbackForm.Widget
{
    public class FeedbackWidgetViewModel
    {
        public FeedbackFormConfigViewModel Config { get; set; }
        /// <summary>
        /// Keys compare ordinal and case-insensitive, so "Email" and "email" address the same
        /// entry.
        /// </summary>
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public bool StartMinimized { get; set; }
    }

    public class FeedbackFormConfigViewModel
    {
        public Guid FormId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string SubmitText { get; set; }
        public string CancelText { get; set; }

        public List<FeedbackFieldViewModel> Fields { get; set; } = new List<FeedbackFieldViewModel>();
    }

    public class FeedbackFieldViewModel
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public FeedbackFieldType Type { get; set; }
        public bool Required { get; set; }
        /// <summary>
        /// Not initialized, so it stays null unless a caller sets it, unlike Fields.
        /// </summary>
        public List<string> Options { get; set; }
    }

}
