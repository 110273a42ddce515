/*
 * Renders a dropdown menu for choosing an act kind. The menu trigger shows the model's current
 * type name, and each item calls the client-side newact function with 'changeActKind' and a fixed
 * number. ExecuteAsync writes the markup top to bottom and reads only TypeName, BulkAction,
 * TicketCount and TicketsTooltip from the model. When BulkAction is false the menu lists eight
 * items. When it is true only the Note and Message items appear, and an entity count chip partial
 * follows the menu. The lazily built scope manager and the tag-helper fields serve only that one
 * partial call.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_SD_Act__ActKindChooser), @"mvc.1.0.view", @"/Views/SD/Act/_ActKindChooser.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using System.Web;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Localization;
    using Microsoft.Extensions.Localization;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Controllers;
    using Mimerex.WebApp.Resources;
    using Microsoft.AspNetCore.Mvc.Localization;
#line default
#line hidden
#nullable restore
    // These checksum attributes pair each source path, for this view and its imports, with a
    // SHA-256 hash, and the metadata attribute names the view by the same path.
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"66d144620ac47e6549a54e6eaff49b89639ad6a32d6e3e216580cdde42dd7781", @"/Views/SD/Act/_ActKindChooser.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/SD/Act/_ActKindChooser.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_SD_Act__ActKindChooser : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SD.Act.ActKindChooserModel>
    #nullable disable
    {
        /// <summary>
        /// Static because the partial's name never changes between renders. Its Value becomes the
        /// partial tag helper's Name, and the attribute itself is recorded on the execution
        /// context.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "~/Views/Shared/_EntityCountChip.cshtml", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0649
        /// <summary>
        /// Holds the context for the tag helper being run. Begin sets it and End resets it, so it
        /// is only meaningful between those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning restore 0649
        /// <summary>
        /// Invokes every tag helper added to an execution context. One runner serves the whole page
        /// instance.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Stays null until the scope manager property is first read.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Created on first access only, so a render with BulkAction false never builds a
                // scope manager.
                if (__backed__tagHelperScopeManager == null)
                {
                    // The start and end writing-scope delegates let the manager redirect output
                    // while a tag helper's child content is captured.
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Replaced with a fresh instance each time the bulk branch runs, so no state carries over
        /// between renders.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the menu in document order. The eight items differ only in the number passed to
        /// newact, the icon name, the colour class and the localized label.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n<fluent-menu class=\"drawer-act-kind-chooser\">\r\n    <fluent-menu-button slot=\"trigger\" appearance=\"stealth\" class=\"drawer-act-kind-title\">\r\n        <span class=\"drawer-act-kind-text\">");
            #nullable restore
#line 17 "/Views/SD/Act/_ActKindChooser.cshtml"
                                      // Write HTML-encodes the type name, so characters such as <
                                      // in it appear as text instead of becoming markup.
                                      Write(Model.TypeName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n    </fluent-menu-button>\r\n    <fluent-menu-list>\r\n        <fluent-menu-item");
            // Opens the onclick attribute and announces three value parts. The prefix and suffix
            // supply the surrounding quotes, and the numeric arguments are positions in the view
            // source that do not change the output.
            BeginWriteAttribute("onclick", " onclick=\"", 499, "\"", 581, 3);
            // The first part is a literal and is written unchanged.
            WriteAttributeValue("", 509, "$(\'.act-action\').newact(\'changeActKind\',", 509, 40, true);
            // The number is written after a one-space prefix. The whole attribute therefore reads
            // "$('.act-action').newact('changeActKind', 8);" for this Note item.
            WriteAttributeValue(" ", 549, 8, 550, 29, false);
#nullable restore
#line 19 "/Views/SD/Act/_ActKindChooser.cshtml"
// Closes the call. All three parts must come between BeginWriteAttribute and EndWriteAttribute, in
// this order.
WriteAttributeValue("", 579, ");", 579, 2, true);

#line default
#line hidden
#nullable disable
            // Writes the closing quote. The next attribute cannot start before this call.
            EndWriteAttribute();
            WriteLiteral(">\r\n            <span slot=\"start\"");
            // The class value joins three parts. The icon prefix and the icon name have no
            // separator between them, and the colour class follows after one space.
            BeginWriteAttribute("class", " class=\"", 615, "\"", 706, 3);
            WriteAttributeValue("", 623, "icon-ic_fluent_", 623, 15, true);
            // Combined with the prefix, this gives "icon-ic_fluent_note_20_regular", and the full
            // class becomes "icon-ic_fluent_note_20_regular collapsed-command-fabric__green".
            WriteAttributeValue("", 638, "note_20_regular", 638, 36, false);
            WriteAttributeValue(" ", 674, "collapsed-command-fabric__green", 675, 32, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            ");
            #nullable restore
#line 20 "/Views/SD/Act/_ActKindChooser.cshtml"
       // The localized Note label is written HTML-encoded, like every other label in the menu.
       Write(Mimerex.WebApp.Resources.Localization.Note);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </fluent-menu-item>\r\n");
            #nullable restore
#line 22 "/Views/SD/Act/_ActKindChooser.cshtml"
         // When BulkAction is true, the six items up to the Other item are skipped. In that case
         // only Note and Message remain selectable.
         if (!Model.BulkAction)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <fluent-menu-item");
            BeginWriteAttribute("onclick", " onclick=\"", 847, "\"", 932, 3);
            WriteAttributeValue("", 857, "$(\'.act-action\').newact(\'changeActKind\',", 857, 40, true);
            // The Meeting item passes 3 to changeActKind.
            WriteAttributeValue(" ", 897, 3, 898, 32, false);
#nullable restore
#line 24 "/Views/SD/Act/_ActKindChooser.cshtml"
WriteAttributeValue("", 930, ");", 930, 2, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <span slot=\"start\"");
            BeginWriteAttribute("class", " class=\"", 966, "\"", 1066, 3);
            WriteAttributeValue("", 974, "icon-ic_fluent_", 974, 15, true);
            // Meeting uses the coffee icon with the red colour class.
            WriteAttributeValue("", 989, "drink_coffee_20_regular", 989, 47, false);
            WriteAttributeValue(" ", 1036, "collapsed-command-fabric__red", 1037, 30, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            ");
            #nullable restore
#line 25 "/Views/SD/Act/_ActKindChooser.cshtml"
       Write(Mimerex.WebApp.Resources.Localization.Meeting);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </fluent-menu-item>\r\n        <fluent-menu-item");
            BeginWriteAttribute("onclick", " onclick=\"", 1166, "\"", 1253, 3);
            WriteAttributeValue("", 1176, "$(\'.act-action\').newact(\'changeActKind\',", 1176, 40, true);
            // The PhoneCall item passes 2.
            WriteAttributeValue(" ", 1216, 2, 1217, 34, false);
#nullable restore
#line 27 "/Views/SD/Act/_ActKindChooser.cshtml"
WriteAttributeValue("", 1251, ");", 1251, 2, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <span slot=\"start\"");
            BeginWriteAttribute("class", " class=\"", 1287, "\"", 1382, 3);
            WriteAttributeValue("", 1295, "icon-ic_fluent_", 1295, 15, true);
            WriteAttributeValue("", 1310, "call_20_regular", 1310, 41, false);
            WriteAttributeValue(" ", 1351, "collapsed-command-fabric__blue", 1352, 31, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            ");
            #nullable restore
#line 28 "/Views/SD/Act/_ActKindChooser.cshtml"
       Write(Mimerex.WebApp.Resources.Localization.PhoneCall);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </fluent-menu-item>\r\n        <fluent-menu-item");
            BeginWriteAttribute("onclick", " onclick=\"", 1484, "\"", 1568, 3);
            WriteAttributeValue("", 1494, "$(\'.act-action\').newact(\'changeActKind\',", 1494, 40, true);
            // The Letter item passes 4.
            WriteAttributeValue(" ", 1534, 4, 1535, 31, false);
#nullable restore
#line 30 "/Views/SD/Act/_ActKindChooser.cshtml"
WriteAttributeValue("", 1566, ");", 1566, 2, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <span slot=\"start\"");
            BeginWriteAttribute("class", " class=\"", 1602, "\"", 1696, 3);
            WriteAttributeValue("", 1610, "icon-ic_fluent_", 1610, 15, true);
            WriteAttributeValue("", 1625, "mail_edit_20_regular", 1625, 38, false);
            // Letter is the only item with the yellow colour class.
            WriteAttributeValue(" ", 1663, "collapsed-command-fabric__yellow", 1664, 33, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            ");
            #nullable restore
#line 31 "/Views/SD/Act/_ActKindChooser.cshtml"
       Write(Mimerex.WebApp.Resources.Localization.Letter);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </fluent-menu-item>\r\n        <fluent-menu-item");
            BeginWriteAttribute("onclick", " onclick=\"", 1795, "\"", 1885, 3);
            WriteAttributeValue("", 1805, "$(\'.act-action\').newact(\'changeActKind\',", 1805, 40, true);
            // The VoiceMessage item passes 5.
            WriteAttributeValue(" ", 1845, 5, 1846, 37, false);
#nullable restore
#line 33 "/Views/SD/Act/_ActKindChooser.cshtml"
WriteAttributeValue("", 1883, ");", 1883, 2, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <span slot=\"start\"");
            BeginWriteAttribute("class", " class=\"", 1919, "\"", 2011, 3);
            WriteAttributeValue("", 1927, "icon-ic_fluent_", 1927, 15, true);
            WriteAttributeValue("", 1942, "mic_20_regular", 1942, 44, false);
            // VoiceMessage and WrittenMessage use the plain colour class with no suffix.
            WriteAttributeValue(" ", 1986, "collapsed-command-fabric", 1987, 25, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            ");
            #nullable restore
#line 34 "/Views/SD/Act/_ActKindChooser.cshtml"
       Write(Mimerex.WebApp.Resources.Localization.VoiceMessage);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </fluent-menu-item>\r\n        <fluent-menu-item");
            BeginWriteAttribute("onclick", " onclick=\"", 2116, "\"", 2203, 3);
            WriteAttributeValue("", 2126, "$(\'.act-action\').newact(\'changeActKind\',", 2126, 40, true);
            // The WrittenMessage item passes 6.
            WriteAttributeValue(" ", 2166, 6, 2167, 34, false);
#nullable restore
#line 36 "/Views/SD/Act/_ActKindChooser.cshtml"
WriteAttributeValue("", 2201, ");", 2201, 2, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <span slot=\"start\"");
            BeginWriteAttribute("class", " class=\"", 2237, "\"", 2331, 3);
            WriteAttributeValue("", 2245, "icon-ic_fluent_", 2245, 15, true);
            WriteAttributeValue("", 2260, "calligraphy_pen_20_regular", 2260, 46, false);
            WriteAttributeValue(" ", 2306, "collapsed-command-fabric", 2307, 25, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            ");
            #nullable restore
#line 37 "/Views/SD/Act/_ActKindChooser.cshtml"
       Write(Mimerex.WebApp.Resources.Localization.WrittenMessage);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </fluent-menu-item>\r\n        <fluent-menu-item");
            BeginWriteAttribute("onclick", " onclick=\"", 2438, "\"", 2521, 3);
            WriteAttributeValue("", 2448, "$(\'.act-action\').newact(\'changeActKind\',", 2448, 40, true);
            // The Other item passes 10, the largest number in the menu.
            WriteAttributeValue(" ", 2488, 10, 2489, 30, false);
#nullable restore
#line 39 "/Views/SD/Act/_ActKindChooser.cshtml"
WriteAttributeValue("", 2519, ");", 2519, 2, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <span slot=\"start\"");
            BeginWriteAttribute("class", " class=\"", 2555, "\"", 2646, 3);
            WriteAttributeValue("", 2563, "icon-ic_fluent_", 2563, 15, true);
            WriteAttributeValue("", 2578, "chat_20_regular", 2578, 37, false);
            WriteAttributeValue(" ", 2615, "collapsed-command-fabric__blue", 2616, 31, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            ");
            #nullable restore
#line 40 "/Views/SD/Act/_ActKindChooser.cshtml"
       // The Other label ends the block that is shown only when BulkAction is false.
       Write(Mimerex.WebApp.Resources.Localization.Other);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </fluent-menu-item>\r\n");
            #nullable restore
#line 42 "/Views/SD/Act/_ActKindChooser.cshtml"
        }

#line default
#line hidden
#nullable disable
            // The Message item is written in both modes and passes 1.
            WriteLiteral("        <fluent-menu-item");
            BeginWriteAttribute("onclick", " onclick=\"", 2755, "\"", 2838, 3);
            WriteAttributeValue("", 2765, "$(\'.act-action\').newact(\'changeActKind\',", 2765, 40, true);
            WriteAttributeValue(" ", 2805, 1, 2806, 30, false);
#nullable restore
#line 43 "/Views/SD/Act/_ActKindChooser.cshtml"
WriteAttributeValue("", 2836, ");", 2836, 2, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <span slot=\"start\"");
            BeginWriteAttribute("class", " class=\"", 2872, "\"", 2957, 3);
            WriteAttributeValue("", 2880, "icon-ic_fluent_", 2880, 15, true);
            WriteAttributeValue("", 2895, "mail_20_regular", 2895, 37, false);
            WriteAttributeValue(" ", 2932, "collapsed-command-fabric", 2933, 25, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            ");
            #nullable restore
#line 44 "/Views/SD/Act/_ActKindChooser.cshtml"
       Write(Mimerex.WebApp.Resources.Localization.Message);

#line default
#line hidden
#nullable disable
            // Closes the list and the menu. Anything written after this point sits outside the
            // dropdown.
            WriteLiteral("\r\n        </fluent-menu-item>\r\n    </fluent-menu-list>\r\n</fluent-menu>\r\n");
            #nullable restore
#line 47 "/Views/SD/Act/_ActKindChooser.cshtml"
 // Only bulk mode shows the count chip, placed directly after the menu.
 if (Model.BulkAction)
{

#line default
#line hidden
#nullable disable
            // Indents the partial's output to match the surrounding markup.
            WriteLiteral("    ");
            // Begin pushes a new execution context for a self-closing partial element. The id
            // string identifies this tag helper use within the view. The body delegate returns at
            // once because a self-closing element has no child content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "66d144620ac47e6549a54e6eaff49b89639ad6a32d6e3e216580cdde42dd778118467", async() => {
                return;
            }
            );
            // CreateTagHelper builds the partial tag helper. Adding it to the context is what
            // makes RunAsync process it.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // Points the partial at the shared entity count chip view.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#nullable restore
#line 49 "/Views/SD/Act/_ActKindChooser.cshtml"
// Builds a new EntityCountChipModel on each render, copying TicketCount and TicketsTooltip into
// it. The partial receives this object, not the chooser's own model.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = new Mimerex.WebApp.Models.SD.Ticket.EntityCountChipModel() { EntityCount = Model.TicketCount, Tooltip = Model.TicketsTooltip };

#line default
#line hidden
#nullable disable
            // Records the bound model value among the context's attributes, next to the name
            // attribute added above.
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // RunAsync runs the partial tag helper, which renders the chip view into the context's
            // output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // Child content is filled in only when the helper has not set its own. For this
            // self-closing element the delegate adds nothing.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // The output must be written before End pops the context, or the chip would not
            // appear.
            Write(__tagHelperExecutionContext.Output);
            // End pops the scope and restores the previous context. Every Begin must be matched by
            // an End here.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Writes the line break after the chip, still inside the bulk branch.
            WriteLiteral("\r\n");
#nullable restore
#line 51 "/Views/SD/Act/_ActKindChooser.cshtml"
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// The properties marked with RazorInject are set before ExecuteAsync runs. Their private
        /// setters keep view code from replacing them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// The HTML helper is typed to ActKindChooserModel, matching the model type the page is
        /// declared with.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SD.Act.ActKindChooserModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
