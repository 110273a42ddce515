/*
 * Names of HTML editor configurations; Base is 0 and so the default.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Mimerex.WebApp.TagHelpers.Inputs;

public enum HtmlEditorConfigName { Base, Act, Minimalized, AssetCheck, ServiceDescription }
