[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Process_TicketColumns), @"mvc.1.0.view", @"/Views/Process/TicketColumns.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line 10 "/Views/_ViewImports.cshtml"
    using System.Linq
    ;

#line default
#line hidden
    #nullable restore
    using global::System.Threading.Tasks
;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line 11 "/Views/_ViewImports.cshtml"

#line default
#line hidden
    #line 13 "/Views/_ViewImports.cshtml"

#line default
#line hidden
    #line 14 "/Views/_ViewImports.cshtml"
    using Mimerex.Global;

#line default
#line hidden
    #line 15 "/Views/_ViewImports.cshtml"

#line default
#line hidden
    #line 16 "/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Users;

#line default
#line hidden
    #line 17 "/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Settings;

#line default
#line hidden
    #line 18 "/Views/_ViewImports.cshtml"

#line default
#line hidden
    #line 19 "/Views/_ViewImports.cshtml"

#line default
#line hidden
    #line 20 "/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Common;

#line default
#line hidden
    #line 21 "/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Processes;

#line default
#line hidden
    #line 22 "/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"2c0adeaa8ba32bcb08ca5172354038b365a241b25fdbdc0693933ab862a1c6a5", @"/Views/Process/TicketColumns.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Process/TicketColumns.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #pragma warning restore 1591
    internal sealed class Views_Process_TicketColumns : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Processes.TicketColumnsModel>
    {
        #line hidden
        #pragma warning disable 0649
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning restore 0649
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 1 "/Views/Process/TicketColumns.cshtml"

    Layout = "~/Views/Shared/_AdminForms.cshtml";
    ViewBag.Title = Model.ProcessName + " - " + Mimerex.WebApp.Resources.Localization.TicketColumns;
    bool isPopup = (ViewBag.isPopup != null)? ViewBag.isPopup : Context.GetParam("Popup") == bool.TrueString;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 4 "/Views/Process/TicketColumns.cshtml"
Write((Html.AntiForgeryToken()));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"col-md-12 no-col-padding form-col\">\r\n");
#nullable restore
#line 6 "/Views/Process/TicketColumns.cshtml"
     if (!isPopup)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"page__title\">\r\n            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "2c0adeaa8ba32bcb08ca5172354038b365a241b25fdbdc0693933ab862a1c6a55319", async() => {
#nullable restore
#line 8 "/Views/Process/TicketColumns.cshtml"
                Write(ViewBag.Title);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
#nullable restore
#line 8 "/Views/Process/TicketColumns.cshtml"
            __Mimerex_WebApp_TagHelpers_Text.Intent = Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 10 "/Views/Process/TicketColumns.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 35 "/Views/Process/TicketColumns.cshtml"
Write(Html.DisplayFor(m => m.Grid, "Grid", new { handle = "handle", ajaxGrid = true, forceRelationGrid = true, viewData = new ViewDataDictionary(new global::Microsoft.AspNetCore.Mvc.ModelBinding.EmptyModelMetadataProvider(), new global::Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary()) { {"processId", Model.Grid.ProcessId} } }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 37 "/Views/Process/TicketColumns.cshtml"
Write(Html.HiddenFor(m=>isPopup));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n\r\n");
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    <script>\r\n        var gridSettings = new GridSettings($(\'#");
#nullable restore
#line 43 "/Views/Process/TicketColumns.cshtml"
                        Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                WriteLiteral("\'));\r\n\r\n        var commandHandler = new MimerexCommandHandler({\r\n            $grid: gridSettings.$grid,\r\n            getCommandType: function (selectedRows) {\r\n                if (selectedRows.length == 1) {\r\n                    var jsonData = selectedRows[0].rowData;\r\n                    var isCustomCol = jsonData.sTable != \'tHdTicket\' ? 1 : 0;\r\n                    return { type: 1026, param1: jsonData.relid, param2: isCustomCol };\r\n                }\r\n                if (selectedRows.length > 1) {\r\n                    return { type: 1026, param1: -1, param2: 0 };\r\n                }\r\n                return { type: 1026, param1: 0, param2: 0 };\r\n            }\r\n        });\r\n\r\n        function addTicketColumn() {\r\n            ShowModalWindow(\'");
#nullable restore
#line 59 "/Views/Process/TicketColumns.cshtml"
                      Write(Url.Action("NewTicketColumn", "Process"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\', { processId: \'");
#nullable restore
#line 59 "/Views/Process/TicketColumns.cshtml"
                                                                                      Write(Model.ProcessId);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"' }, function () {
                refresh();
            });
        }

        function deleteTicketColumn() {
            var grid = $('#");
#nullable restore
#line 65 "/Views/Process/TicketColumns.cshtml"
                    Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"');
            var itemsToDelete = [];
            var items = grid.find("".highlight"");
            $.each(items, function (index, item) {
                var rowData = $(item).data('row');
                itemsToDelete.push(rowData.relid);
            });
            if (itemsToDelete.length > 0) {
                ShowModalDialog([
                        DialogButtonFactory.Destructive({ text: Localization['Remove2'] }),
                        DialogButtonFactory.CancelDestructive()
                    ], Localization.WarningRemoveSelectedItems, Localization['Warning'], function (result, params) {
                    if (result === DialogButtons.Destructive) {
                        $.post(""");
#nullable restore
#line 77 "/Views/Process/TicketColumns.cshtml"
                           Write(Url.Action("DeleteTicketColumns", "Process"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\", { processId: \'");
#nullable restore
#line 77 "/Views/Process/TicketColumns.cshtml"
                                                                                                    Write(Model.ProcessId);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"', ids: itemsToDelete.join("", "") }, function (data) {
                            refresh();
                        });
                    }
                });
            }
        }

        function refresh() {
            $('#");
#nullable restore
#line 87 "/Views/Process/TicketColumns.cshtml"
           Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                WriteLiteral("\').alvaogrid(\'refresh\');\r\n            if (window.opener !== null && window.opener.$(\'#Hd-CTicketTypeListCtrl\\\\.State\').length > 0) {\r\n                window.opener.$(\'#Hd-CTicketTypeListCtrl\\\\.State\').alvaogrid(\'refresh\');\r\n            }\r\n            if (window.opener !== null && !window.opener.$(\".layout_body_detail\").is(\':visible\')) {\r\n                window.opener.location.reload();\r\n            } \r\n        }\r\n    </script>\r\n");
            }
            );
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Processes.TicketColumnsModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
