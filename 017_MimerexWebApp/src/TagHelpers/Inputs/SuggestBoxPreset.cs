/*
 * Suggest box presets; @object escapes the C# keyword, and none is the default.
 */
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers.Inputs;

public enum SuggestBoxPreset
{
    none, person, section, @object, objects, group, account, members
}
