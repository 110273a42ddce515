/*
 * Loads the current user's display preferences from CurrentUserSettings into bindable properties
 * when constructed, and writes them all back in UpdateProfileValues, which Execute calls. The
 * SelectListItem properties build the dropdown options and mark as selected the one matching the
 * current value. Ticket mark behaviour is stored as an integer but bound as a string. The private
 * _ticketMarkBehaviorId property converts between the two on load and save. Whether the theme
 * picker appears depends on the DbProperty setting, not on the user.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class PersonDisplayModel
    {
        public string TicketMarkBehavior { get; set; }
        public bool DetailedTiles { get; set; }
        public bool DetailHorizontal { get; set; }
        public bool ProductDetailHorizontal { get; set; }
        public bool ShowThemePicker() {
            // Reads an application-wide DbProperty value, so every user gets the same answer.
            return DbProperty.WebApp_AllowThemeChange;
        }

        /// <summary>
        /// Mapping inorder to display 3 different options in a dropdown
        /// </summary>

        int _ticketMarkBehaviorId
        {
            // "none" maps to 0 and "toSolve" to 1. Any other string maps to 2, including "all",
            // null or an unexpected value such as "x".
            get
            {
                if (TicketMarkBehavior == "none") return 0;
                if (TicketMarkBehavior == "toSolve") return 1;
                return 2;
            }
            set
            {
                // The reverse mapping: 1 becomes "toSolve" and 0 becomes "none". Any other number,
                // such as 2, 7 or -1, becomes "all". A stored 7 is therefore saved back as 2.
                switch (value)
                {
                    case 1: TicketMarkBehavior = "toSolve";break;
                    case 0: TicketMarkBehavior = "none";break;
                    default: TicketMarkBehavior = "all";break; // 2
                }
            }
        }


        public bool SmallGridSize { get; set; }
        /// <summary>
        /// The default is replaced by the stored setting in the constructor.
        /// </summary>
        public string StartPage { get; set; } = "portal";

        int _personId;
        public bool ShowLines { get; set; }
        public bool ShowPageNames { get; set; }
        public int SelectedColorThemeId { get; set; }

        public ThemeColor Theme { get; set; } = new ThemeColor(false);

        public IEnumerable<SelectListItem> StartPageItems
        {
            get
            {
                // The option values are the exact strings stored in StartPage. If StartPage holds
                // any other value, no option is marked selected.
                return new[]{
                           new SelectListItem(Localization.MainPage, "portal", StartPage == "portal"),
                           new SelectListItem(Localization.Tickets, "tickets", StartPage == "tickets")
                };
            }
        }
        public IEnumerable<SelectListItem> TicketMarkItems
        {
            get
            {
                // These values must stay in step with the strings _ticketMarkBehaviorId
                // recognises. Otherwise a choice falls through to 2 ("all") when saved.
                return new[] {
                           new SelectListItem(Localization.None, "none", TicketMarkBehavior == "none"),
                           new SelectListItem(Localization.ConcerningMe, "toSolve", TicketMarkBehavior == "toSolve"),
                           new SelectListItem(Localization.All, "all", TicketMarkBehavior == "all")
                };
            }
        }

        public IEnumerable<SelectListItem> DetailLayoutItems
        {
            get
            {
                // The values are "False" and "True", the same text as bool.ToString, so a posted
                // choice binds back onto the bool property.
                return new[] {
                           new SelectListItem(Localization.OnTheRight, "False", DetailHorizontal == false),
                           new SelectListItem(Localization.OnTheBottom, "True", DetailHorizontal == true)
                };
            }
        }

        public IEnumerable<SelectListItem> ProductLayoutItems
        {
            get
            {
                return new[] {
                           new SelectListItem(Localization.OnTheRight, "False", ProductDetailHorizontal == false),
                           new SelectListItem(Localization.OnTheBottom, "True", ProductDetailHorizontal == true)
                };
            }
        }
        public IEnumerable<SelectListItem> GridSizeItems
        {
            get
            {
                return new[] {
                           new SelectListItem(Localization.Normal, "False", SmallGridSize == false),
                           new SelectListItem(Localization.Smaller, "True", SmallGridSize == true)
                };
            }
        }

        public PersonDisplayModel()
        {
            _personId = PersonPrincipal.CurrentPersonId;
            // Assigning through the private setter turns the stored number into the string that
            // TicketMarkItems and binding work with.
            this._ticketMarkBehaviorId = CurrentUserSettings.TicketMarkBehavior.Value;
            this.SmallGridSize = CurrentUserSettings.SmallGridSize.Value;
            this.ShowLines = CurrentUserSettings.ShowGridLines.Value;
            this.ShowPageNames = CurrentUserSettings.ShowPageNames.Value;
            this.DetailedTiles = CurrentUserSettings.TicketsDetailedTiles.Value;
            this.DetailHorizontal = CurrentUserSettings.DetailHorizontal.Value;
            this.ProductDetailHorizontal = CurrentUserSettings.ProductDetailHorizontal.Value;

            // The selected theme is cast to int for binding. UpdateProfileValues writes it to the
            // ThemeColor setting.
            this.SelectedColorThemeId = (int)ThemeColor.GetSelectedTheme();

            this.StartPage = CurrentUserSettings.StartPage.Value;
        }

        public void Execute()
        {
            // Just persists the bound values; nothing is validated here.
            UpdateProfileValues();
        }
        public void UpdateProfileValues()
        {
            // Reading the private getter turns the bound string back into the stored number.
            CurrentUserSettings.TicketMarkBehavior.Value = this._ticketMarkBehaviorId;

            CurrentUserSettings.SmallGridSize.Value = SmallGridSize;
            CurrentUserSettings.ShowGridLines.Value = ShowLines;
            CurrentUserSettings.ShowPageNames.Value = ShowPageNames;
            CurrentUserSettings.TicketsDetailedTiles.Value = DetailedTiles;
            CurrentUserSettings.DetailHorizontal.Value = DetailHorizontal;
            CurrentUserSettings.ProductDetailHorizontal.Value = ProductDetailHorizontal;
            CurrentUserSettings.ThemeColor.Value = this.SelectedColorThemeId;
            CurrentUserSettings.StartPage.Value = StartPage;
        }
    }

}
