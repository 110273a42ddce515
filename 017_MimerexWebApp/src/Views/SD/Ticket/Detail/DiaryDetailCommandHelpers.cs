using System.Text.Encodings.Web;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Html;

namespace Mimerex.WebApp.Views.SD.Ticket.Detail;

/// <summary>
/// Helper methods for rendering Fluent UI command buttons and menu items in the diary/detail header.
/// </summary>
public static class DiaryDetailCommandHelpers
{
    /// <summary>
    /// One shared encoder instance is used for every attribute and text value so all helpers escape
    /// the same way.
    /// </summary>
    private static readonly HtmlEncoder Html = HtmlEncoder.Default;
    private static readonly JavaScriptEncoder Js = JavaScriptEncoder.Default;

    /// <summary>Opens drawer on click and stores URL in href for Ctrl+B bookmark. Fallback for when click/JS run.</summary>
    private static string GetDrawerOnclick(string url)
    {
        // The href carries the same URL so the link can still be bookmarked or opened without the
        // click handler.
        var hrefAttr = "href=\"" + Html.Encode(url ?? string.Empty) + "\"";
        // The URL is JavaScript-encoded first so it cannot break out of the quoted string literal,
        // then the whole handler is HTML-encoded because it sits inside a double-quoted attribute.
        var onclickValue = Html.Encode("return openDrawer(event, '" + Js.Encode(url ?? string.Empty) + "');");
        var onclickAttr = "onclick=\"" + onclickValue + "\"";
        return hrefAttr + " " + onclickAttr;
    }

    /// <summary>Primary command button (icon-only) that opens URL in drawer and sets href for Ctrl+B.</summary>
    public static HtmlString CommandButton(string url, string icon, string title)
    {
        var drawerAttrs = GetDrawerOnclick(url);
        return new HtmlString(
            $"<fluent-button icon-only class=\"command__button\" appearance=\"subtle\" tabindex=\"0\" " +
            $"{drawerAttrs} data-href=\"{Html.Encode(url ?? string.Empty)}\">" +
            $"<div class=\"command-img icon-ic_fluent_{Html.Encode(icon ?? string.Empty)}\" title=\"{Html.Encode(title ?? string.Empty)}\"></div>" +
            "</fluent-button>");
    }

    /// <summary>Menu item that opens URL in drawer; optional keepActSelected for document links in act context.</summary>
    public static HtmlString MenuItem(string url, string icon, string text, bool keepActSelected = false)
    {
        var drawerAttrs = GetDrawerOnclick(url);
        // The attribute is emitted only when requested, so ordinary menu items carry no
        // data-keep-act-selected at all.
        var keep = keepActSelected ? " data-keep-act-selected=\"true\"" : "";
        return new HtmlString(
            $"<fluent-menu-item tabindex=\"0\" role=\"menuitem\" data-indent=\"0\" {drawerAttrs}{keep} data-href=\"{Html.Encode(url ?? string.Empty)}\">" +
            $"<div slot=\"start\" class=\"command-img icon-ic_fluent_{Html.Encode(icon ?? string.Empty)}\"></div>{Html.Encode(text ?? string.Empty)}</fluent-menu-item>");
    }

    /// <summary>Menu item with dynamic onclick (e.g. approval flow).</summary>
    public static HtmlString MenuItemWithClick(string onclick, string icon, string text, string? id = null, string? cssClass = null)
    {
        // A null id or class omits the attribute entirely, while an empty string still emits it
        // with an empty value.
        var idAttr = id != null ? " id=\"" + Html.Encode(id) + "\"" : "";
        var classAttr = cssClass != null ? " class=\"" + Html.Encode(cssClass) + "\"" : "";
        return new HtmlString(
            $"<fluent-menu-item tabindex=\"0\" role=\"menuitem\" data-indent=\"0\"{idAttr}{classAttr} onclick=\"{Html.Encode(onclick ?? string.Empty)}\">" +
            $"<div slot=\"start\" class=\"command-img icon-ic_fluent_{Html.Encode(icon ?? string.Empty)}\"></div>" +
            $"{Html.Encode(text ?? string.Empty)}</fluent-menu-item>");
    }

    /// <summary>Menu divider.</summary>
    public static HtmlString MenuDivider()
    {
        return new HtmlString("<fluent-divider role=\"separator\"></fluent-divider>");
    }

    /// <summary>Toggle menu item (e.g. Bookmark / Remove bookmark, Group / Remove from group).</summary>
    public static HtmlString MenuItemToggle(int actId, string cssClass, string icon, string textOn, string textOff, bool isCurrentlyOn)
    {
        // When the toggle is on, "selected" is appended to the class list alongside menu-item.
        var selected = isCurrentlyOn ? " selected" : "";
        var dataTextOn = Html.Encode(textOn ?? string.Empty);
        var dataTextOff = Html.Encode(textOff ?? string.Empty);
        return new HtmlString(
            $"<fluent-menu-item tabindex=\"0\" role=\"menuitem\" data-indent=\"0\" data-actId=\"{actId}\" class=\"{Html.Encode(cssClass ?? string.Empty)} menu-item{selected}\" data-text-on=\"{dataTextOn}\" data-text-off=\"{dataTextOff}\">" +
            $"<div slot=\"start\" class=\"command-img icon-ic_fluent_{Html.Encode(icon ?? string.Empty)}\"></div>" +
            $"<span class=\"command-text\">{(isCurrentlyOn ? dataTextOff : dataTextOn)}</span></fluent-menu-item>");
    }
}
