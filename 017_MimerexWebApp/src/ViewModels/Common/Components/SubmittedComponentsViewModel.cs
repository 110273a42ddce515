/*
 * Pairs a section title with its submitted field values, starting from an empty dictionary.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Common.Components
{
    public class SubmittedComponentsViewModel
    {
        public string Title { get; set; }
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
    }
}
