/*
 * Form model for a component showcase page. Each group of properties feeds one kind of input
 * (text, float, text area, checkbox, dropdown, radio, suggest, date, rating, HTML editor) in
 * default, required, disabled and other variants, plus a set of Grid-prefixed fields. Data
 * annotation attributes on some properties supply the server-side validation messages. The
 * constructor prepares the dropdown and radio option lists, an empty SubmittedValues list and one
 * fresh Guid per HTML editor upload.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.ViewModels.Common.Components
{
    public class ComponentsViewModel
    {
        public string GridFirstName { get; set; }
        public string GridLastName { get; set; }
        public string GridTextArea { get; set; }
        public string GridNotes { get; set; }
        public string GridDropDown { get; set; }

        public bool GridCheckbox { get; set; }

        /// <summary>
        /// GridSuggestId holds one int while GridSuggestIds is a string, the same split as
        /// SuggestSingle and SuggestMultiple below.
        /// </summary>
        public int GridSuggestId { get; set; }

        public string GridSuggestIds { get; set; } 

        public DateTime? GridDateOnly { get; set; }
        public DateTime? GridDateAndTime { get; set; }

        // Text Input
        public string TextInputDefault { get; set; }

        /// <summary>
        /// Required fails for null, empty or whitespace-only text and adds this message to model
        /// state.
        /// </summary>
        [Required(ErrorMessage = "This field is required.")]
        public string TextInputRequired { get; set; }

        /// <summary>
        /// EmailAddress checks only a filled-in value; a null value passes, so the field may be
        /// left out but must look like an address when given.
        /// </summary>
        [EmailAddress(ErrorMessage = "Invalid email address.")]
        public string TextInputEmail { get; set; }

        public string TextInputWithPattern { get; set; }
        public string TextInputMaxLength { get; set; }
        public string TextInputReadOnly { get; set; }
        public string TextInputDisabled { get; set; }

        // Float Input
        public double FloatInputDefault { get; set; }
        /// <summary>
        /// All four float fields are non-nullable doubles, so a new instance holds 0 in each.
        /// </summary>
        public double FloatInputRequired { get; set; }
        public double FloatInputWithPlaceholder { get; set; }
        public double FloatInputDisabled { get; set; }

        // Text Area
        public string TextAreaDefault { get; set; }
        public string TextAreaAutoresize { get; set; }
        public string TextAreaWithPlaceholder { get; set; }

        [Required(ErrorMessage = "Comments are required.")]
        public string TextAreaRequired { get; set; }

        public string TextAreaDisabled { get; set; }

        // Checkbox
        public bool CheckboxDefault { get; set; }
        public bool CheckboxWithHelp { get; set; }
        public bool CheckboxIndeterminate { get; set; }
        public bool CheckboxDisabled { get; set; }
        public bool CheckboxSwitch { get; set; }

        // DropDown
        public string DropDownDefault { get; set; }

        /// <summary>
        /// An empty selection fails Required with this message; the choices come from DropDownList.
        /// </summary>
        [Required(ErrorMessage = "Please select an option.")]
        public string DropDownRequired { get; set; }
        public string DropDownDisabled { get; set; }
        public IEnumerable<SelectListItem> DropDownList { get; set; }

        // Radio Buttons
        public int RadioDefault { get; set; }
        public int RadioHorizontal { get; set; }
        public int RadioDisabled { get; set; }
        /// <summary>
        /// The radio items use the string values 0, 1 and 2, so a posted choice parses into the int
        /// Radio properties above.
        /// </summary>
        public IEnumerable<SelectListItem> RadioItems { get; set; }

        // Suggest
        public int SuggestSingle { get; set; }
        /// <summary>
        /// Kept as a string, unlike the int SuggestSingle and SuggestDisabled.
        /// </summary>
        public string SuggestMultiple { get; set; }
        public int SuggestDisabled { get; set; }

        // Date
        [Required(ErrorMessage = "Date is required.")]
        public DateTime? DateOnlyField { get; set; }
        public DateTime? DateAndTimeField { get; set; }
        public DateTime? DateWithMinField { get; set; }
        public DateTime? DateDisabled { get; set; }

        // Ratings
        public int RatingDefault { get; set; }
        public int RatingBrand { get; set; }
        public int RatingMarigold { get; set; }
        public int RatingCustomIcon { get; set; }
        public int RatingMaxTen { get; set; }

        /// <summary>
        /// Being a non-nullable int, RatingRequired always holds a number, which is 0 when nothing
        /// was set.
        /// </summary>
        [Required(ErrorMessage = "Rating is required.")]
        public int RatingRequired { get; set; }
        public int RatingDisabled { get; set; }

        // HTML Editor
        public string HtmlEditorDefault { get; set; }
        /// <summary>
        /// Each HTML editor string is paired with a Guid upload id that the constructor sets fresh.
        /// </summary>
        public Guid HtmlEditorDefaultUploadId { get; set; }
        public string HtmlEditorAct { get; set; }
        public Guid HtmlEditorActUploadId { get; set; }
        public string HtmlEditorMinimalized { get; set; }
        public Guid HtmlEditorMinimalizedUploadId { get; set; }
        public string HtmlEditorDisabled { get; set; }
        public Guid HtmlEditorDisabledUploadId { get; set; }

        /// <summary>
        /// Just for demonstration purposes, can be removed
        /// </summary>
        public bool IsSubmitted { get; set; }
        /// <summary>
        /// Starts as an empty list; each entry is a titled dictionary of submitted values.
        /// </summary>
        public List<SubmittedComponentsViewModel> SubmittedValues { get; set; }

        public ComponentsViewModel()
        {
            // The option lists are rebuilt on every construction, so a model created during
            // binding gets them too.
            DropDownList = new List<SelectListItem>
            {
                new SelectListItem { Value = "option1", Text = "Option 1" },
                new SelectListItem { Value = "option2", Text = "Option 2" },
                new SelectListItem { Value = "option3", Text = "Option 3" },
            };

            RadioItems = new List<SelectListItem>
            {
                new SelectListItem { Value = "0", Text = "Radio 1" },
                new SelectListItem { Value = "1", Text = "Radio 2" },
                new SelectListItem { Value = "2", Text = "Radio 3" },
            };

            SubmittedValues = new List<SubmittedComponentsViewModel>();

            // Each construction draws new Guids, so two instances do not share upload ids unless a
            // caller or model binding overwrites them.
            HtmlEditorDefaultUploadId = Guid.NewGuid(); // new uploader instance
            HtmlEditorActUploadId = Guid.NewGuid(); 
            HtmlEditorMinimalizedUploadId = Guid.NewGuid(); 
            HtmlEditorDisabledUploadId = Guid.NewGuid(); 
        }
    }
}
