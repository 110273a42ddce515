#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views__ViewImports), @"mvc.1.0.view", @"/Views/_ViewImports.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using Mimerex.API.Report.Model.Report;
    using Mimerex.API.Account.Model.User;
    using Mimerex.Apps.Model.Calendar;
    using Mimerex.API.Document.Model;
    using Mimerex.API.Document.Model.Common;
    using Mimerex.API.Common.Model.Processing;
    using Mimerex.API.Common.Model.Info;
    using Mimerex.API.Subsystem.Web.Controllers.Model.LibraryItem;
    using Mimerex.API.Common.Model.Security;
    using Mimerex.API.Common.Model.Localization;
    using Mimerex.API.Common.Model.Notification;
    using Mimerex.API.Common.Model.Secret;
    using Mimerex.API.Common.Model.Group;
    using Mimerex.Context.ProcessHub.Activity.Model;
    using Mimerex.API.Common.Model.Schedule;
    using Mimerex.API.Common.Model.Scenario;
    using Mimerex.API.Export.Model;
    using Mimerex.API.Common.Model.Expression;
    using Mimerex.API.Document.Model.Letter;
    using Mimerex.API.Common.Model.Department;
    using Mimerex.API.Account.Model.Notification;
    using Mimerex.API.Document.Model.Document;
    using Mimerex.API.Document.Model.Memo;
    using Context.Documents.Model;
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
    using Mimerex.WebApp.Controllers.Administration;
    using Mimerex.WebApp.Controllers.Administration.Suppliers;
    using Mimerex.WebApp.Controllers.Home;
    using Mimerex.WebApp.Controllers.Inventory;
    using Mimerex.WebApp.Controllers.Management;
    using Mimerex.WebApp.Controllers.Recruitment;
    using Mimerex.WebApp.Controllers.SD;
    using Mimerex.WebApp.Controllers.SD.KB;
    using Mimerex.WebApp.Controllers.SD.Report;
    using Mimerex.WebApp.Controllers.Settings;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Infrastructure.Authorization;
    using Mimerex.WebApp.Infrastructure.Common;
    using Mimerex.WebApp.Infrastructure.HtmlHelpers;
    using Mimerex.WebApp.Infrastructure.Mail;
    using Mimerex.WebApp.Middleware;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Models.Database.tAct;
    using Mimerex.WebApp.Models.Database.tAttach;
    using Mimerex.WebApp.Models.Database.tMail;
    using Mimerex.WebApp.Models.Database.tPerson;
    using Mimerex.WebApp.Models.Database.tSLAAlert;
    using Mimerex.WebApp.Models.Database.tSupplier;
    using Mimerex.WebApp.Models.Database.tTicket;
    using Mimerex.WebApp.Models.Database.tTicketChange;
    using Mimerex.WebApp.Models.Filter;
    using Mimerex.WebApp.Models.Info;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.TagHelpers;
    using Mimerex.WebApp.Views.SD.Ticket.Detail;
    using Mimerex.WebApp.Filters;
    using Mimerex.WebApp.Models.Common;
    using Mimerex.WebApp.Configuration;
    using Mimerex.WebApp.Models.Database.tDocument;
    
    #line default
    #line hidden
    using Mimerex.API.SD.Model;
    using Mimerex.API.Account.Model;
    using Mimerex.API.SD;
    using Mimerex.API.Account;
    using Mimerex.API.MailDownloader;
    using Mimerex.API.Common.Model.Account;
    using Mimerex.API.SD.Model.Ticket;
    using Mimerex.Apps.Model;
    using Mimerex.Apps.Model.Gantt;
    using Mimerex.Apps.Model.ToDo;
    using Mimerex.API.Common.Model;
    using Mimerex.API.Common.Model.Location;
    using Mimerex.API.Common.Model.News;
    using Mimerex.API.Common.Model.Object;
    using Mimerex.API.Common.Model.Person;
    using Mimerex.API.Common.Model.Project;
    using Mimerex.AI.Chatbot;
    using Mimerex.API.Common.Model.Contact;
    using Mimerex.API.Common.Model.Configuration;
    using Mimerex.Global;
    using System.Net.Mail;
    using Context.Mails.Model;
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
    // Razor hosting compares this SHA256 with the current contents of the file named in the third
    // argument to tell whether that file has changed. The hash and the path must stay together.
    // The class body is empty because _ViewImports renders nothing. It only supplies the
    // namespaces listed above to the views under /Views, such as the Models, Resources and
    // Models.Common namespaces that the diary header relies on for Localization and PortraitModel.
    // Removing a namespace from this file affects every view that uses types from that namespace
    // without its own using directive.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/_ViewImports.cshtml")]
    #nullable restore
    internal sealed class Views__ViewImports : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
    }
}
#pragma warning restore 1591
