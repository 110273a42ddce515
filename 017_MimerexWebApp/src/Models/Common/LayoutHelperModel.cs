/*
 * Derives layout details from the current request and user: whether the page's grid supports a
 * tile view and is currently shown as tiles, and the browser page title with the application name
 * appended.
 */
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Chatbot;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Http;


namespace Mimerex.WebApp.Models.Common
{
    public class LayoutHelperModel
    {
        /// <summary>
        /// Returns (isTileView, isSupported). Controller and action names are lowercased before
        /// comparison, but searchedType must be exactly "request". Every tickets action counts as
        /// supported, yet only index, requestertickets and communication read a stored display
        /// mode. Any other page returns (false, false).
        /// </summary>
        public static (bool, bool) GridOptions(HttpRequest requestBase)
        {
            bool isTileView = false;
            bool isSupported = false;

            var controllerName = requestBase.RouteValues["controller"].ToString().ToLower();
            var actionName = requestBase.RouteValues["action"].ToString().ToLower();
            // Shared prefix for all display-setting lookups; each branch appends its own grid
            // path.
            var prefix = "Software\\RALLAREX\\Service Desk\\Layout\\";

            if (controllerName == "tickets")
            {
                if (actionName == "index")
                {
                    isTileView = TableViewSettings.GetDisplaySettings($"{prefix}Console\\HdTicketListCtrl_AllRequest") == TableDisplayMode.TileView;
                }
                else if (actionName == "requestertickets")
                {
                    isTileView = TableViewSettings.GetDisplaySettings($"{prefix}WebApp\\RequesterTicketsGrid") == TableDisplayMode.TileView;
                }
                else if (actionName == "communication")
                {
                    isTileView = TableViewSettings.GetDisplaySettings($"{prefix}WebApp\\PersonCommunicationGrid") == TableDisplayMode.TileView;
                }

                isSupported = true;
            }
            else if (controllerName == "search" && requestBase.Query["searchedType"] == "request")
            {
                isTileView = TableViewSettings.GetDisplaySettings($"{prefix}Console\\HdTicketListCtrl_Search") == TableDisplayMode.TileView;
                isSupported = true;
            }

            return (isTileView, isSupported); 
        }

        /// <summary>
        /// A null or empty name yields the application name alone. A name that already contains the
        /// application name is kept; any other name gets it as a suffix, e.g. "Tickets" with
        /// application "App" becomes "Tickets - App".
        /// </summary>
        public static string PageTitle(string pageName)
        {
            if (string.IsNullOrEmpty(pageName))
            {
                return PersonPrincipal.Current.ApplicationName;
            }

            return pageName.Contains(PersonPrincipal.Current.ApplicationName) ? pageName : $"{pageName} - {PersonPrincipal.Current.ApplicationName}";
        }
    }
}
