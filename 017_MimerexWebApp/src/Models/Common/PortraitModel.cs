/*
 * Builds what a portrait needs for one person or guest: the name, a color picked from the name,
 * the size, optional online presence and the ids the detail link uses. GetHtml renders the model
 * through the shared _Portrait partial view into an HTML string. GetPortraitCellData wraps that
 * string and the name in a dictionary for a grid cell.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Users;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.Common;

public class PortraitModel
{
    public string Name { get; set; }
    public string FluentColor { get; set; }
    public int? PortraitId { get; set; }
    public bool ShouldShowPortrait { get; set; }
    public bool IsPerson { get; set; }
    public bool OpensDetail { get; set; }
    public int? TicketId { get; set; }
    public int? ActId { get; set; }
    public Guid? GuestGuid { get; set; }
    public UserPresence UserPresence { get; set; }
    public bool WithDevices { get; set; }
    public bool IsEmail { get; set; }
    public PortraitSizeEnum PortraitSize { get; set; }
    public string TooltipLabel { get; set; }
    public string TooltipValue { get; set; }

    public PortraitModel(
        string name, bool shouldShow, int portraitId,
        PortraitSizeEnum portraitSize = PortraitSizeEnum.Size64, int? ticketId = null, int? actId = null,
        string userAzureObjectId = null, bool isPerson = true, bool opensDetail = false, Guid? guestGuid = null)
    {
        this.Name = name;
        this.GuestGuid = guestGuid;
        // A guest GUID always hides the portrait image, whatever shouldShow says.
        this.ShouldShowPortrait = shouldShow && guestGuid == null;
        this.FluentColor = GetFluentColorFromName(name);
        this.PortraitSize = portraitSize;
        this.PortraitId = portraitId;
        this.IsPerson = isPerson;
        this.OpensDetail = opensDetail;

        // Compares with the guest person's id, which decides below whether TicketId is kept.
        bool isGuest = portraitId == API.Common.Person.GetGuest().iPersonId;
        // Presence is looked up only with a non-empty userAzureObjectId; the avatar size is the
        // enum's number, for example 64 for Size64.
        if (!string.IsNullOrEmpty(userAzureObjectId))
        {
            UserPresence = new UserPresence().GetPresenceForUser(userAzureObjectId); ;
            if (UserPresence != null)
                UserPresence.AvatarSize = (int)this.PortraitSize;
        }
        // ActId wins when given; TicketId is stored only for the guest portrait without an act id
        // and stays null otherwise.
        if (actId.HasValue)
            this.ActId = actId;
        else if (isGuest)
            this.TicketId = ticketId;

        this.PortraitId = portraitId;
    }

    string GetFluentColorFromName(string name)
    {
        string[] portraitColors =
        [
            "dark-red",
            "cranberry",
            "red",
            "pumpkin",
            "peach",
            "marigold",
            "gold",
            "brass",
            "brown",
            "forest",
            "seafoam",
            "dark-green",
            "light-teal",
            "teal",
            "steel",
            "blue",
            "royal-blue",
            "cornflower",
            "navy",
            "lavender",
            "purple",
            "grape",
            "lilac",
            "pink",
            "magenta",
            "plum",
            "beige",
            "mink",
            "platinum",
            "anchor"
        ];

        var source = string.IsNullOrEmpty(name) ? string.Empty : name;

        // With 30 colors the hash is reduced to 0 to 29: a hash of -47 gives 47 % 30 = 17,
        // "cornflower". A null or empty name hashes the empty string, so all such portraits share
        // one color. Adding or removing a color reassigns colors for existing names.
        var index = Math.Abs(source.GetStableHashCode()) % portraitColors.Length;
        return portraitColors.ElementAt(index);
    }

    public string GetHtml()
    {
        var controller = new Mimerex.WebApp.Infrastructure.Controller(string.Empty, AppIds.Admin); //only for rendering view on html string

        var routeData = new RouteData();
        routeData.Values.Add("action", "RenderPartialView");
        routeData.Values.Add("controller", "Controller");

        // A new HttpContextAccessor reads the HttpContext of the current request flow, so a
        // request context exists only when this is called while handling a request. The route
        // values are placeholders for the render.
        var actionContext = new ActionContext(new HttpContextAccessor().HttpContext, routeData,
            new ControllerActionDescriptor());

        controller.ControllerContext = new ControllerContext(actionContext);
        return controller.RenderPartialView("~/Views/Shared/_Portrait.cshtml", this,
            new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary()));
    }

    /// <summary>
    /// The "name" key is always added, even with a null name. "portrait" is added only when
    /// showTiles is not true and the name is non-empty. The image shows when portraitHash is
    /// non-empty, and a person id that does not parse becomes 0.
    /// </summary>
    public static Dictionary<string, object>? GetPortraitCellData(object personId, object name, object portraitHash = null, bool? showTiles = null, bool isPerson = true)
        {
        Dictionary<string, object> retval = new();
        string personName = name?.ToString();
        if (!showTiles.GetValueOrDefault() && !string.IsNullOrEmpty(personName))
        {
            int.TryParse(personId?.ToString(), out int id);

            // Small grid rows get size 16, others 20.
            var portraitSize = Mimerex.WebApp.Infrastructure.CurrentUserSettings.SmallGridSize.Value
                ? PortraitSizeEnum.Size16
                : PortraitSizeEnum.Size20;

            
            // Portrait
            retval.Add("portrait", new PortraitModel(personName, !string.IsNullOrEmpty(portraitHash?.ToString()), id, portraitSize, null, null, null, isPerson).GetHtml());
            }
        retval.Add("name", personName);
        return retval;
    }

    public enum PortraitSizeEnum
    {
        Size16 = 16,
        Size20 = 20,
        Size24 = 24,
        Size28 = 28,
        Size32 = 32,
        Size36 = 36,
        Size40 = 40,
        Size48 = 48,
        Size56 = 56,
        Size64 = 64,
        Size72 = 72,
        Size96 = 96,
        Size120 = 120,
        /// <summary>
        /// These aliases share values with Size20 and Size24, so casting 20 back to the enum cannot
        /// tell which name was meant.
        /// </summary>
        Extra_Small = Size20,
        S = Size24,
        Separate20 = Size20
    }
}
