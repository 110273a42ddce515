/*
 * Renders the admin page listing the Slas rights of one person or role, chosen by whether
 * Model.PersonId is non-zero. The page writes an optional title, a grid from Model.grid through
 * the Grid display template, and a scripts section whose JavaScript maps grid selections to
 * command types, opens create and remove dialogs, and refreshes both this grid and the opener
 * window's list. Unlike the section page, the grid id is fixed in the script and only rights with
 * neither a role nor a section name can be removed.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Slas_SlasRights), @"mvc.1.0.view", @"/Views/Slas/SlasRights.cshtml")]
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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"ab6af64e8a330f50acfe98e87a7a5ec5ab87053202c070491afa5a44cf83e47e", @"/Views/Slas/SlasRights.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", @"/Views/Slas/SlasRights.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Slas_SlasRights : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Slas.SlasRightsModel>
    #nullable disable
    {
        #pragma warning disable 0649
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning restore 0649
        /// <summary>
        /// One runner serves all tag helper elements on the page.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built lazily on first use and reused for every later tag helper scope in this render.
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
        /// Holds the Text helper for the title element, replaced each time one is created.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            Layout = "~/Views/Shared/_AdminForms.cshtml";

            // Combines the model's Name with a localized suffix; for example, a Name of "Ops"
            // gives "Ops - " followed by the RequesterOfServices text.
            ViewBag.Title = Model.Name + " - " + Localization.RequesterOfServices;
            #nullable restore
#line 8 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SlasRights.cshtml"
 
    // Only the exact string "True" turns on popup mode; any other value, or none, shows the title
    // block.
    var isPopup = Context.GetParam("Popup") == "True";

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
            #nullable restore
#line 12 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SlasRights.cshtml"
 if (!isPopup)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"page__title\">\r\n        ");
            // Begins the title element; the lambda writing ViewBag.Title runs only if the helper
            // has not already set its own content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "ab6af64e8a330f50acfe98e87a7a5ec5ab87053202c070491afa5a44cf83e47e4671", async() => {
                Write(ViewBag.Title);
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            // Intent is set on the helper and then recorded as the element's intent attribute
            // before the helper runs.
            __Mimerex_WebApp_TagHelpers_Text.Intent =
#nullable restore
#line 14 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SlasRights.cshtml"
                     TextIntent.pageTitle;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // RunAsync has to come before the content check below, since the helper may set the
            // output content itself.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Ends the scope opened by Begin, bringing back any enclosing tag helper context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 18 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SlasRights.cshtml"
}

#line default
#line hidden
#nullable disable
            // The Grid template gets handleCommands, editAsPopup and hideFooter as extra view data
            // from the anonymous object.
            Write(Html.DisplayFor(m => m.grid, "Grid", new
{                                                       
                handleCommands = true,                                  
                editAsPopup = false,                                    
                hideFooter = true}                                      
));

            WriteLiteral("\r\n\r\n");
            // The scripts section is only registered here; its lambda writes the script when the
            // layout renders that section.
            DefineSection("scripts", async() => {
                // The script looks the grid up by a fixed element id rather than by Model.grid, so
                // the grid template must render that id. With one row selected, param2 is the
                // row's strRole if it is non-empty and its SlaRightsSectionName otherwise.
                WriteLiteral(@"
    <script language=""javascript"">
        var userType = 2;
        var roleType = 3;
        var gridSettings = new GridSettings($('#Hd-PersonSlaRightsListCtrl'));

        var commandHandler = new MimerexCommandHandler({
            $grid: gridSettings.$grid,
            getCommandType: function (selectedRows) {
                if (selectedRows.length == 1) {
                    var jsonData = selectedRows[0].rowData;
                    return { type: 1039, param1: jsonData.iSlaRightsId, param2: jsonData.strRole != """" ? jsonData.strRole : jsonData.SlaRightsSectionName };
                }
                else if (selectedRows.length == 0) {
                    return { type: 1038, param1: null, param2: null };
                }
                else {
                    var itemsToDelete = [];
                    var canDeleteAtLeastOne = false;
                    $.each(selectedRows, function (index, item) {
                        var jsonData = item.rowData;
                       ");
                // A row is queued for removal only when strRole and SlaRightsSectionName are both
                // empty. For example, with three rows selected and one having strRole set, the
                // other two ids are joined with commas and param2 is 0; if no row qualifies,
                // param1 is an empty string and param2 is 1.
                WriteLiteral(@" if ((jsonData.strRole != """" ? jsonData.strRole : jsonData.SlaRightsSectionName) == """") {
                            canDeleteAtLeastOne = true;
                            itemsToDelete.push(jsonData.iSlaRightsId);
                        }
                    });
                    return { type: 1040, param1: itemsToDelete.join("",""), param2: canDeleteAtLeastOne ? 0 : 1 };
                }
            }
        });

        function removeSlasRights(ids) {
            ShowModalDialog([
                    DialogButtonFactory.Destructive(),
                    DialogButtonFactory.CancelDestructive()
                ], Localization.DeleteAllItems, Localization['Warning'], function (result, params) {
                if (result === DialogButtons.Destructive) {
                    $.post(""");
#nullable restore
#line 44 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SlasRights.cshtml"
                       // The remove post runs only after the destructive button is confirmed, and
                       // it sends the anti-forgery token with the comma-joined ids.
                       Write(Url.DefaultAction("RemoveSlasRights", "Slas"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\", { \'rulesIds\': ids, __RequestVerificationToken: antiForgeryToken() }, function () {\r\n                        refreshGrid();\r\n                    });                \r\n                }\r\n            });\r\n        }\r\n\r\n        function createSlasRight(){\r\n            ShowModalWindow(\r\n                \'");
#nullable restore
#line 52 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SlasRights.cshtml"
            Write(Url.DefaultAction("CreateSlasRight", "Slas"));

#line default
#line hidden
#nullable disable
                // The server writes both ids as literals, and the browser evaluates the ternary.
                // For example, PersonId 0 and RoleId 7 send Id 7 with type roleType (3); PersonId
                // 5 sends Id 5 with type userType (2).
                WriteLiteral("\', {\'Id\': ");
#nullable restore
#line 52 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SlasRights.cshtml"
                                                                 Write(Model.PersonId);

#line default
#line hidden
#nullable disable
                WriteLiteral(" != 0 ? ");
#nullable restore
#line 52 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SlasRights.cshtml"
                                                                                     Write(Model.PersonId);

#line default
#line hidden
#nullable disable
                WriteLiteral(" : ");
#nullable restore
#line 52 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SlasRights.cshtml"
                                                                                                                 Write(Model.RoleId);

#line default
#line hidden
#nullable disable
                WriteLiteral(", \'type\': ");
#nullable restore
#line 52 "D:\Mimerex-restructure\EnterpriseWorkflow50\Mimerex.WebApp\Views\Slas\SlasRights.cshtml"
                                                                                                                                     Write(Model.PersonId);

#line default
#line hidden
#nullable disable
                // refreshGrid always reloads this page's grid. On non-mobile devices that have an
                // opener window, it then refreshes the opener's person list if present, otherwise
                // its role list, and reloads the whole opener page only when neither exists.
                WriteLiteral(@" != 0 ? userType : roleType}, refreshGrid);
        }

        function refreshGrid() {
            $('#Hd-PersonSlaRightsListCtrl').alvaogrid('refresh');
			if (LAYOUT_GLOBAL.device.mobileDeviceOrOA == false && openerExists()) {
				if (window.opener.$('#Hd-PersonListCtrl').length > 0) {
					window.opener.$('#Hd-PersonListCtrl').alvaogrid('refresh');
				} else if (window.opener.$('#Hd-RoleListCtrl').length > 0) {
					window.opener.$('#Hd-RoleListCtrl').alvaogrid('refresh');
				} else {
					window.opener.location.reload();
				}	
            }
        };
    </script>
");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// These injected helpers are set by the view activator before rendering; default! only
        /// quiets nullable warnings until that assignment.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// The typed HTML helper gives DisplayFor strong typing over SlasRightsModel members such
        /// as grid.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Slas.SlasRightsModel> Html { get;private set; } = default!;
    }
}
#pragma warning restore 1591
