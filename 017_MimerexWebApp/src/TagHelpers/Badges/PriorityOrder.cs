/*
 * Priority levels numbered 1 to 5, from Planning up to Critical.
 */
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers.Badges;

public enum PriorityOrder
{
    Planning = 1,
    Low,
    Medium,
    High,
    Critical
}
