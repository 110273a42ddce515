/*
 * Renders one task row of a ticket's task list as HTML from a TicketTaskViewModel. ExecuteAsync
 * writes the markup strictly in output order. First comes a root div whose class, data attributes
 * and draggable flag depend on completion and the due date. Inside it are a drag handle, a toggle
 * button with four icon variants, and the title shown through the mimerex-text tag helper next to
 * a hidden text input. Then come a date block with its text and a hidden mimerex-datetime input
 * bound to DueDate, and a delete button. All three tag helper blocks share one execution context
 * field, and each Begin must be closed by End before the next block starts.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_SD_Ticket_Detail_Tasks__Task), @"mvc.1.0.view", @"/Views/SD/Ticket/Detail/Tasks/_Task.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default

    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.ViewModels;
    using Mimerex.WebApp.ViewModels.SD;
    using Mimerex.WebApp.Views;
    using Mimerex.WebApp.Models;
    using System.ComponentModel.DataAnnotations;
    using Mimerex.WebApp.TagHelpers;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Localization;
    using Mimerex.WebApp.Service;

    #line default
    #line hidden
    #nullable restore

    /// <summary>
    /// The RazorSourceChecksum attributes record SHA-256 hashes of the view and of the imports
    /// file, which the Razor runtime can compare to detect changed sources; the hash strings are
    /// opaque and must not be edited by hand.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"b3003da75e1c657a05307879d8b5c1996c99101c0891dfb20a36ab996f00a275", @"/Views/SD/Ticket/Detail/Tasks/_Task.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_SD_Ticket_Detail_Tasks__Task : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.SD.Ticket.TicketTaskViewModel>
    {
        /// <summary>
        /// Static and shared by every render; its Value is both cast into the tag helper's Class
        /// property and added to the context, so the property and the attribute list carry the same
        /// class text.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "tasks__item-title", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "tasks__date-text", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The class value holds two tokens, tasks__date-input and is-hidden, so the date input is
        /// emitted with the hidden marker already applied.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "tasks__date-input is-hidden", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of whichever tag helper block is open; Begin replaces it and End
        /// restores the enclosing one, so it is only valid between a matching Begin/End pair.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Reused by both mimerex-text blocks: each block stores a fresh instance from
        /// CreateTagHelper here, overwriting the previous one after that block has finished.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        private global::Mimerex.WebApp.TagHelpers.Inputs.DateTime __Mimerex_WebApp_TagHelpers_Inputs_DateTime;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use so that a render with no tag helpers never allocates it; it
        /// receives the page's writing-scope callbacks so tag helper child content is buffered
        /// instead of written straight to the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        #pragma warning disable 1998
        /// <summary>
        /// Every Write and WriteLiteral appends to the page output in sequence, so reordering any
        /// two steps reorders the HTML; Write HTML-encodes model values, while WriteLiteral emits
        /// markup unchanged.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line (1,2)-(2,53) 1 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"

    // These three locals are computed once and reused by the root div, the date block class and
    // the date text tag helper.
    bool hasDate = Model.DueDate.HasValue;
    // ToShortDateString follows the current culture, so the visible date text changes with the
    // request culture; with no due date it is the empty string.
    string dateText = hasDate ? Model.DueDate.Value.ToShortDateString() : "";
    // The data-date value uses a fixed four-digit-year, two-digit-month, two-digit-day pattern so
    // it does not vary by culture, unlike the visible text; with no due date it is empty, giving
    // data-date="" rather than omitting the attribute.
    string dataDateAttr = hasDate ? Model.DueDate.Value.ToString("yyyy-MM-dd") : "";

#line default
#line hidden
#nullable disable
            WriteLiteral("<div");
            // The trailing count 2 is the number of WriteAttributeValue calls before
            // EndWriteAttribute: the fixed tasks__item token and the conditional done token.
            BeginWriteAttribute("class", " class=\"", 355, "\"", 422, 2);
            WriteAttributeValue("", 363, "tasks__item", 363, 11, true);
#nullable restore
#line 5 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
// For a completed task the class becomes "tasks__item tasks__item--done"; the leading " " is the
// separator placed before this second value.
WriteAttributeValue(" ", 374, Model.IsCompleted ? "tasks__item--done" : "", 375, 47, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // data-id, data-order and data-date are built from raw literal quotes around encoded
            // values, so each value must stay between its opening and closing literal.
            WriteLiteral(" data-id=\"");
#nullable restore
#line 5 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
                                                                                                          Write(Model.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-order=\"");
#nullable restore
#line 5 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
                                                                                                                      Write(Model.DisplayOrder);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-date=\"");
#nullable restore
#line 5 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
                                                                                                                                       Write(dataDateAttr);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            // A single-value attribute: completed tasks are written with draggable="false", open
            // ones with draggable="true".
            BeginWriteAttribute("draggable", " draggable=\"", 497, "\"", 548, 1);
#nullable restore
#line 5 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 509, Model.IsCompleted ? "false" : "true", 509, 39, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Closes the root div's start tag and opens the drag handle span.
            WriteLiteral(">\r\n    <span");
            // Four parts make one class string: "tasks__icon", then " icon-ic_fluent_", then the
            // icon name with an empty prefix so it joins without a space, then "
            // tasks__item-drag"; the result is "tasks__icon
            // icon-ic_fluent_re_order_dots_vertical_20_regular tasks__item-drag". The later icon
            // spans follow the same pattern.
            BeginWriteAttribute("class", " class=\"", 561, "\"", 639, 4);
            WriteAttributeValue("", 569, "tasks__icon", 569, 11, true);
            WriteAttributeValue(" ", 580, "icon-ic_fluent_", 581, 16, true);
            WriteAttributeValue("", 596, "re_order_dots_vertical_20_regular", 596, 26, false);
            WriteAttributeValue(" ", 622, "tasks__item-drag", 623, 17, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 640, "\"", 675, 1);
#nullable restore
#line 6 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
// The tooltip text comes from the DragToReorder resource and is HTML-encoded as an attribute
// value.
WriteAttributeValue("", 648, Localization.DragToReorder, 648, 27, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@"></span>
    <div class=""tasks__item-content"">
        <fluent-button class=""tasks__item-toggle"" appearance=""transparent"" icon-only>
            <span");
            BeginWriteAttribute("class", " class=\"", 829, "\"", 903, 4);
            WriteAttributeValue("", 837, "tasks__icon", 837, 11, true);
            WriteAttributeValue(" ", 848, "icon-ic_fluent_", 849, 16, true);
            WriteAttributeValue("", 864, "circle_20_regular", 864, 20, false);
            WriteAttributeValue(" ", 884, "tasks__toggle-todo", 885, 19, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 904, "\"", 930, 1);
#nullable restore
#line 9 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 912, Localization.ToDo, 912, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            <span");
            // The hover variant pairs the regular checkmark icon with the Complete tooltip.
            BeginWriteAttribute("class", " class=\"", 958, "\"", 1034, 4);
            WriteAttributeValue("", 966, "tasks__icon", 966, 11, true);
            WriteAttributeValue(" ", 977, "icon-ic_fluent_", 978, 16, true);
            WriteAttributeValue("", 993, "checkmark_circle_20_regular", 993, 21, false);
            WriteAttributeValue(" ", 1014, "tasks__toggle-hover", 1015, 20, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1035, "\"", 1065, 1);
#nullable restore
#line 10 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 1043, Localization.Complete, 1043, 22, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            <span");
            // The done variant uses the filled checkmark icon with the Completed tooltip.
            BeginWriteAttribute("class", " class=\"", 1093, "\"", 1174, 4);
            WriteAttributeValue("", 1101, "tasks__icon", 1101, 11, true);
            WriteAttributeValue(" ", 1112, "icon-ic_fluent_", 1113, 16, true);
            WriteAttributeValue("", 1128, "checkmark_circle_20_filled", 1128, 27, false);
            WriteAttributeValue(" ", 1155, "tasks__toggle-done", 1156, 19, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1175, "\"", 1206, 1);
#nullable restore
#line 11 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 1183, Localization.Completed, 1183, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            <span");
            BeginWriteAttribute("class", " class=\"", 1234, "\"", 1308, 4);
            WriteAttributeValue("", 1242, "tasks__icon", 1242, 11, true);
            WriteAttributeValue(" ", 1253, "icon-ic_fluent_", 1254, 16, true);
            WriteAttributeValue("", 1269, "circle_20_regular", 1269, 20, false);
            WriteAttributeValue(" ", 1289, "tasks__toggle-open", 1290, 19, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1309, "\"", 1337, 1);
#nullable restore
#line 12 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 1317, Localization.Reopen, 1317, 20, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@"></span>
        </fluent-button>
        <div class=""tasks__item-info"">
            ");
            // Opens the mimerex-text scope; the string argument is a unique id for this tag helper
            // instance, and the lambda, which writes the encoded Title, runs only when the output
            // asks for child content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b3003da75e1c657a05307879d8b5c1996c99101c0891dfb20a36ab996f00a27512836", async() => {
#nullable restore
#line 14 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
               Write(Model.Title);

#line default
#line hidden
#nullable disable
            }
            );
            // The Class property is set and the same attribute recorded in the context before the
            // runner executes, so the tag helper sees it during Process.
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // title is added as a plain HTML attribute on the output, not as a tag helper
            // property; the count 1 means one value part follows.
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "title", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 14 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
AddHtmlAttributeValue("", 1471, Model.Title, 1471, 12, false);

#line default
#line hidden
#nullable disable
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            // Truncate and Intent are set as typed properties and also recorded so they appear in
            // the context's attribute list; truncate uses minimized style, so it is written
            // without a value.
            __Mimerex_WebApp_TagHelpers_Text.Truncate = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("truncate", __Mimerex_WebApp_TagHelpers_Text.Truncate, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.normal;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // After the tag helper runs, its child content is filled in only if it left the
            // content untouched, so the title lambda supplies the default body.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End must run before the next Begin, otherwise the next block would nest inside this
            // one's context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The hidden text input carries the same title with a 255-character maxlength, beside
            // the displayed mimerex-text.
            WriteLiteral("\r\n            <fluent-text-input class=\"tasks__item-input is-hidden\" maxlength=\"255\"");
            BeginWriteAttribute("value", " value=\"", 1619, "\"", 1639, 1);
#nullable restore
#line 15 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
// Title is HTML-encoded here too, so quotes in a title cannot break out of the value attribute.
WriteAttributeValue("", 1627, Model.Title, 1627, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" appearance=""underline""></fluent-text-input>
        </div>
        <div");
            // The date container gains tasks__item-date--set only when DueDate has a value,
            // reusing hasDate from the start of the method.
            BeginWriteAttribute("class", " class=\"", 1714, "\"", 1780, 2);
            WriteAttributeValue("", 1722, "tasks__item-date", 1722, 16, true);
            WriteAttributeValue(" ", 1738, hasDate ? "tasks__item-date--set" : "", 1739, 41, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1781, "\"", 1814, 1);
#nullable restore
#line 17 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
// The date block's tooltip comes from the SetDeadline resource whether or not a date is set.
WriteAttributeValue("", 1789, Localization.SetDeadline, 1789, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <span");
            // Three calendar icon spans follow: add (regular), add-hover (filled) and the plain
            // calendar icon, each with its own modifier class.
            BeginWriteAttribute("class", " class=\"", 1835, "\"", 1912, 4);
            WriteAttributeValue("", 1843, "tasks__icon", 1843, 11, true);
            WriteAttributeValue(" ", 1854, "icon-ic_fluent_", 1855, 16, true);
            WriteAttributeValue("", 1870, "calendar_add_20_regular", 1870, 26, false);
            WriteAttributeValue(" ", 1896, "tasks__date-add", 1897, 16, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            <span");
            BeginWriteAttribute("class", " class=\"", 1940, "\"", 2029, 4);
            WriteAttributeValue("", 1948, "tasks__icon", 1948, 11, true);
            WriteAttributeValue(" ", 1959, "icon-ic_fluent_", 1960, 16, true);
            WriteAttributeValue("", 1975, "calendar_add_20_filled", 1975, 32, false);
            WriteAttributeValue(" ", 2007, "tasks__date-add-hover", 2008, 22, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            <span");
            BeginWriteAttribute("class", " class=\"", 2057, "\"", 2132, 4);
            WriteAttributeValue("", 2065, "tasks__icon", 2065, 11, true);
            WriteAttributeValue(" ", 2076, "icon-ic_fluent_", 2077, 16, true);
            WriteAttributeValue("", 2092, "calendar_20_regular", 2092, 23, false);
            WriteAttributeValue(" ", 2115, "tasks__date-icon", 2116, 17, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            ");
            // A second mimerex-text scope with its own unique id; its body writes dateText, so a
            // task without a due date renders an empty text element.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b3003da75e1c657a05307879d8b5c1996c99101c0891dfb20a36ab996f00a27518860", async() => {
#nullable restore
#line 21 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
               Write(dateText);

#line default
#line hidden
#nullable disable
            }
            );
            // A new Text instance replaces the first one; only Class and a title attribute are set
            // here, and no Truncate or Intent.
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "title", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 21 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
// The title attribute repeats dateText, so it is also empty when there is no due date.
AddHtmlAttributeValue("", 2199, dateText, 2199, 9, false);

#line default
#line hidden
#nullable disable
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n            ");
            // Self-closing, so the body lambda is empty and the element's content comes only from
            // what the tag helper writes.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-datetime", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "b3003da75e1c657a05307879d8b5c1996c99101c0891dfb20a36ab996f00a27520625", async() => {
            }
            );
            __Mimerex_WebApp_TagHelpers_Inputs_DateTime = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Inputs.DateTime>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Inputs_DateTime);
            // The model expression binds the input to DueDate, giving the tag helper the
            // property's name, metadata and current value from ViewData rather than a plain
            // string.
            __Mimerex_WebApp_TagHelpers_Inputs_DateTime.For = ModelExpressionProvider.CreateModelExpression(ViewData, __model => __model.DueDate);
            __tagHelperExecutionContext.AddTagHelperAttribute("asp-for", __Mimerex_WebApp_TagHelpers_Inputs_DateTime.For, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // date-only is true and show-label false; like the other properties, each is mirrored
            // into the context's attribute list.
            __Mimerex_WebApp_TagHelpers_Inputs_DateTime.DateOnly = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("date-only", __Mimerex_WebApp_TagHelpers_Inputs_DateTime.DateOnly, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_Inputs_DateTime.ShowLabel = false;
            __tagHelperExecutionContext.AddTagHelperAttribute("show-label", __Mimerex_WebApp_TagHelpers_Inputs_DateTime.ShowLabel, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Class comes from the shared static attribute that includes is-hidden.
            __Mimerex_WebApp_TagHelpers_Inputs_DateTime.Class = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Closes the date block, opens the actions area and starts the delete button, whose
            // type="button" keeps it from submitting an enclosing form.
            WriteLiteral("\r\n        </div>\r\n        <div class=\"tasks__item-actions\">\r\n            <button type=\"button\" class=\"tasks__action tasks__action--delete\"");
            BeginWriteAttribute("title", " title=\"", 2485, "\"", 2514, 1);
#nullable restore
#line 24 "/Views/SD/Ticket/Detail/Tasks/_Task.cshtml"
// The delete tooltip comes from the Delete2 resource.
WriteAttributeValue("", 2493, Localization.Delete2, 2493, 21, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                <span");
            // Regular and filled delete icons are both emitted, distinguished by the action-icon
            // and action-icon-hover classes.
            BeginWriteAttribute("class", " class=\"", 2539, "\"", 2614, 4);
            WriteAttributeValue("", 2547, "tasks__icon", 2547, 11, true);
            WriteAttributeValue(" ", 2558, "icon-ic_fluent_", 2559, 16, true);
            WriteAttributeValue("", 2574, "delete_20_regular", 2574, 21, false);
            WriteAttributeValue(" ", 2595, "tasks__action-icon", 2596, 19, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n                <span");
            BeginWriteAttribute("class", " class=\"", 2646, "\"", 2733, 4);
            WriteAttributeValue("", 2654, "tasks__icon", 2654, 11, true);
            WriteAttributeValue(" ", 2665, "icon-ic_fluent_", 2666, 16, true);
            WriteAttributeValue("", 2681, "delete_20_filled", 2681, 27, false);
            WriteAttributeValue(" ", 2708, "tasks__action-icon-hover", 2709, 25, true);
            EndWriteAttribute();
            // Closes the button, the actions div, the content div and the root div opened at the
            // start of the method.
            WriteLiteral("></span>\r\n            </button>\r\n        </div>\r\n    </div>\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Razor injection properties are assigned by the view activator after construction, so
        /// they are null until activation; ModelExpressionProvider is the one the DueDate binding
        /// above depends on.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.ViewModels.SD.Ticket.TicketTaskViewModel> Html { get; private set; } = default!;
        #nullable disable
        /// <summary>
        /// One runner per page instance, used by every RunAsync call in ExecuteAsync.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #nullable restore
    }
}
#pragma warning restore 1591
