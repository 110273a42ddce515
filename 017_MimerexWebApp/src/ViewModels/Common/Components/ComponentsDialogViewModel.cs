/*
 * Model for a demonstration dialog with a name, a category, a person id, an optional deadline and
 * a save-and-close flag. The constructor fills the category choices and an empty SubmittedValues
 * dictionary, so a fresh instance is ready to render and to collect echoed values.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Common.Components
{
    public class ComponentsDialogViewModel
    {
        public string DialogName { get; set; }
        public string DialogCategory { get; set; }
        public int DialogPersonId { get; set; }
        public DateTime? DialogDeadline { get; set; }
        public bool SaveAndClose { get; set; }
        public IEnumerable<SelectListItem> DialogCategoryList { get; set; }

        /// <summary>
        /// Just for demonstration purposes, can be removed
        /// </summary>
        public bool IsSubmitted { get; set; }
        public Dictionary<string,string> SubmittedValues  { get; set; }

        public ComponentsDialogViewModel()
        {
            // Ten fixed categories: Value is the short code that would be posted for
            // DialogCategory, and Text is the label shown.
            DialogCategoryList = new List<SelectListItem>
            {
                new SelectListItem { Value = "hw", Text = "Hardware" },
                new SelectListItem { Value = "sw", Text = "Software" },
                new SelectListItem { Value = "net", Text = "Network" },
                new SelectListItem { Value = "sec", Text = "Security" },
                new SelectListItem { Value = "mail", Text = "E-mail" },
                new SelectListItem { Value = "phone", Text = "Phone" },
                new SelectListItem { Value = "print", Text = "Printers" },
                new SelectListItem { Value = "vpn", Text = "VPN" },
                new SelectListItem { Value = "access", Text = "Access rights" },
                new SelectListItem { Value = "other", Text = "Other" },
            };
            // Starts empty rather than null so entries can be added directly.
            SubmittedValues = new Dictionary<string, string>();
        }
    }

}
