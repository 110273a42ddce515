/*
 * Badge intents with lowercase names; none is 0 and so the default.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers.Badges;

public enum BadgeIntent
{
    none,
    detailTab
}
