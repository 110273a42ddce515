/*
 * Renders the admin page listing the Slas rights of one person or role: an optional page title, a
 * grid drawn by the Grid display template from Model.grid, and a scripts section of JavaScript
 * that connects the grid to a command handler and to modal editors and posts. Server values such
 * as the grid name, the section id and action URLs are written straight into the script text, so
 * the browser code runs on constants fixed at render time. ExecuteAsync writes output in document
 * order. Every edit, create, replace, remove or inheritance action ends by calling
 * refreshGridAndSectionsFromPopup; remove calls it only after the user confirms.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Slas_SectionSlasRights), @"mvc.1.0.view", @"/Views/Slas/SectionSlasRights.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.Infrastructure;
    using System.Text.Encodings.Web;
    using Mimerex.WebApp.TagHelpers;
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"260efa537c4c89c1ea515efc763147907df9d2365bd671aeb711f0ba3d1ecd62", @"/Views/Slas/SectionSlasRights.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", @"/Views/Slas/SectionSlasRights.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Slas_SectionSlasRights : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Slas.SectionSlasRightsModel>
    #nullable disable
    {
        #pragma warning disable 0649
        /// <summary>
        /// Context of the tag helper element being rendered; Begin and End on the scope manager
        /// reassign it, so a nested element gets its own context and the outer one comes back
        /// afterwards.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning restore 0649
        /// <summary>
        /// Runs every tag helper added to an execution context; the page uses one instance for all
        /// its elements.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Backing field for the lazily built scope manager; it stays null until a tag helper
        /// element is first rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built on first access and reused after that; the start and end writing-scope delegates
        /// let it buffer an element's child content apart from the main page output.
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
        /// <summary>
        /// Text tag helper for the title element; CreateTagHelper makes a new instance for each
        /// element that is rendered.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page top to bottom; all output goes to the page writer, except the scripts
        /// section, which is only registered here.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Renders this view inside the admin forms layout instead of as a full page of its
            // own.
            Layout = "~/Views/Shared/_AdminForms.cshtml";

            // The title is set before the popup check, so ViewBag.Title holds it even when the
            // visible title block is skipped.
            ViewBag.Title = Model.SectionName + " - " + Localization.ServiceRequesters;
            #nullable restore
#line 8 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SectionSlasRights.cshtml"
 
    // Ordinal string comparison, so only the exact value "True" counts as a popup; "true", a
    // missing parameter or null all leave isPopup false.
    var isPopup = Context.GetParam("Popup") == "True";

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
            #nullable restore
#line 12 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SectionSlasRights.cshtml"
 // In a popup the title block is left out and the grid starts at the top.
 if (!isPopup)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"page__title\">\r\n        ");
            // Opens a scope for the mimerex-text element; the lambda is its child content, which
            // writes ViewBag.Title only when the content is requested.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "260efa537c4c89c1ea515efc763147907df9d2365bd671aeb711f0ba3d1ecd624767", async() => {
                Write(ViewBag.Title);
            }
            );
            // The helper must be added to the context before RunAsync, or the runner would not
            // process it.
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            // Intent is set on the helper object itself; the AddTagHelperAttribute call below also
            // records it as the element's intent attribute.
            __Mimerex_WebApp_TagHelpers_Text.Intent =
#nullable restore
#line 14 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SectionSlasRights.cshtml"
                     TextIntent.pageTitle;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Lets the Text helper change the element's output before anything is written.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the helper did not set content itself, the child lambda is run now so the title
            // text becomes the element's content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // The finished element, tag and content, is written to the page only after the helper
            // has run.
            Write(__tagHelperExecutionContext.Output);
            // Closes the scope and brings back the outer context; each Begin needs a matching End.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 18 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SectionSlasRights.cshtml"
}

#line default
#line hidden
#nullable disable
            // The anonymous object is passed as extra view data to the Grid template:
            // handleCommands true, editAsPopup false, hideFooter true.
            Write(Html.DisplayFor(m => m.grid, "Grid", new
{                                                      
                handleCommands = true,                                 
                editAsPopup = false,                                   
                hideFooter = true}                                     
));

            WriteLiteral("\r\n\r\n");
            // Registers a section named scripts for the layout to place; its lambda runs when that
            // section is rendered, not at this point.
            DefineSection("scripts", async() => {
                // The grid's SafeName is written inside a jQuery id selector, so the grid element
                // must carry that id.
                WriteLiteral("\r\n    <script language=\"javascript\">\r\n        var gridSettings = new GridSettings($(\'#");
#nullable restore
#line 33 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SectionSlasRights.cshtml"
                                          Write(Model.grid.SafeName);

#line default
#line hidden
#nullable disable
                WriteLiteral("\'));\r\n        var sectionType = 1;\r\n        var sectionId = ");
#nullable restore
#line 35 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SectionSlasRights.cshtml"
                   // The numeric SectionId is written unquoted, so sectionId becomes a JavaScript
                   // number.
                   Write(Model.SectionId);

#line default
#line hidden
#nullable disable
                // Chooses the command from the number of selected rows: one row gives type 1042
                // with that row's iSlaRightsId and the section; none gives 1041 with the section;
                // more gives 1043. For example, rows with ids 4, 9 and 12 give param1 "4,9,12".
                // The doubled quotes inside this verbatim string come out as single quotes, so the
                // script reads join(",").
                WriteLiteral(@";

        var commandHandler = new MimerexCommandHandler({
            $grid: gridSettings.$grid,
            getCommandType: function (selectedRows) {
                if (selectedRows.length == 1) {
                    var jsonData = selectedRows[0].rowData;
                    return { type: 1042, param1: jsonData.iSlaRightsId, param2: sectionId };
                } else if (selectedRows.length == 0) {
                    return { type: 1041, param1: sectionId, param2: null };
                } else {
                    var itemsToDelete = [];
                    $.each(selectedRows, function (index, item) {
                        itemsToDelete.push(item.rowData.iSlaRightsId);
                    });
                    return { type: 1043, param1: itemsToDelete.join("",""), param2: sectionId };
                }
            }
        });

        function editSectionSlasRights(id) {
            ShowModalWindow('");
#nullable restore
#line 55 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SectionSlasRights.cshtml"
                       // Opens the EditSlaRight action in a modal window for one right id and
                       // refreshes when the window closes.
                       Write(Url.DefaultAction("EditSlaRight", "Slas"));

#line default
#line hidden
#nullable disable
                // Asks for confirmation first; the remove post, with the anti-forgery token, is
                // sent only if the destructive button is chosen.
                WriteLiteral("\', { Id: id.toString() }, refreshGridAndSectionsFromPopup);\r\n        }\r\n\r\n        function removeSectionSlasRights(ids) {\r\n            ShowModalDialog([\r\n                        DialogButtonFactory.Destructive({ text: Localization[\'Remove2\'] }),\r\n                        DialogButtonFactory.CancelDestructive()\r\n                    ], Localization.WarningRemoveSelectedItems, Localization[\'Warning\'], function (result, params) {\r\n                if (result === DialogButtons.Destructive) {\r\n                    $.post(\"");
#nullable restore
#line 62 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SectionSlasRights.cshtml"
                       Write(Url.DefaultAction("RemoveSlasRights", "Slas"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\", { \'rulesIds\': ids, __RequestVerificationToken: antiForgeryToken() }, function () {\r\n                        refreshGridAndSectionsFromPopup();\r\n                    });\r\n                }\r\n            });\r\n        }\r\n\r\n        function replaceSlasRights() {\r\n            ShowModalWindow(\'");
#nullable restore
#line 70 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SectionSlasRights.cshtml"
                        // Opens the replace dialog for the whole section, passing sectionId as its
                        // Id.
                        Write(Url.DefaultAction("ReplaceSlasRights", "Slas"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\', { Id: sectionId }, refreshGridAndSectionsFromPopup, undefined, undefined, true);\r\n        }\r\n\r\n        function createSlasRight(){\r\n            ShowModalWindow(\'");
#nullable restore
#line 73 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SectionSlasRights.cshtml"
                        // Creates a right for this section, sending sectionType (1) along with the
                        // section id.
                        Write(Url.DefaultAction("CreateSlasRight", "Slas"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\', { Id: sectionId, type: sectionType }, refreshGridAndSectionsFromPopup);\r\n        }\r\n\r\n        function disableInheritance() {\r\n            $.post(\"");
#nullable restore
#line 76 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SectionSlasRights.cshtml"
               // Posts the section id straight away with no confirmation dialog, then refreshes.
               Write(Url.DefaultAction("DisableInheritance", "Section"));

#line default
#line hidden
#nullable disable
                // A double-click opens the editor only when the row's SlaRightsSectionName is
                // empty or missing; rows that carry a section name are not edited from here.
                WriteLiteral("\", { \'sectionId\': sectionId }, function () {\r\n                refreshGridAndSectionsFromPopup();\r\n            });\r\n        }\r\n\r\n        gridSettings.$grid.on(\'dblclickRow\', function (e, key, data) {\r\n            if (!data.SlaRightsSectionName)\r\n                editSectionSlasRights(data.iSlaRightsId);\r\n        });\r\n    </script>\r\n");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// The five RazorInject properties are filled in by the view activator before ExecuteAsync
        /// runs; the default! initializer only quiets nullable warnings until then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Slas.SectionSlasRightsModel> Html { get;private set; } = default!;
    }
}
#pragma warning restore 1591
