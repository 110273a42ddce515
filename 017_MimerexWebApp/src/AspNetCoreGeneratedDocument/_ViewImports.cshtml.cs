/*
 * Registers the shared view-imports page at /Views/_ViewImports.cshtml as a Razor view item
 * through the assembly attribute, so it is listed alongside the other views. The class body is
 * empty because the imports file only contributes using directives, here Models, Resources and
 * Models.Common. Every view under /Views, such as the diary header above, receives these at the
 * top of its own class file.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views__ViewImports), @"mvc.1.0.view", @"/Views/_ViewImports.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using HtmlAgilityPack;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Authentication;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Primitives;
    using Microsoft.Graph;
    using Newtonsoft.Json;
    using NLog;
    using NLog.Conditions;
    using NLog.Config;
    using NLog.Layouts;
    using NLog.LayoutRenderers;
    using NLog.Targets;
    using NLog.Targets.Wrappers;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Controllers;
    using Mimerex.WebApp.Controllers.SD;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.TagHelpers;
    using Mimerex.WebApp.Views.SD.Ticket.Detail;
    using Mimerex.WebApp.Models.Common;
    
    #line default
    #line hidden
    using Mimerex.API.SD.Model;
    using Mimerex.API.SD;
    using Mimerex.API.SD.Model.Ticket;
    using Mimerex.Apps.Model;
    using Mimerex.API.Common.Model;
    using Mimerex.Global;
    using System.Net.Mail;
    using Microsoft.Kiota.Abstractions;
    using Markdig;
    
    #line default
    #line hidden
    #nullable restore
    #line 1 "/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 2 "/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Resources;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 3 "/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Common;
    
    #line default
    #line hidden
    #nullable disable
    // Records a SHA256 checksum of the imports source together with its path; where Razor runtime
    // compilation is enabled, a checksum that no longer matches the file marks the views depending
    // on it as outdated. The Identifier metadata repeats the path as the item's key.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/_ViewImports.cshtml")]
    #nullable restore
    internal sealed class Views__ViewImports : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
    }
}
#pragma warning restore 1591
