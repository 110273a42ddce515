/*
 * Text intents with lowercase names; normal is 0 and so the default.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers;

public enum TextIntent
{
    normal,
    pageTitle,
    heading,
    title,
    small
}
