#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Section_Rights), @"mvc.1.0.view", @"/Views/Section/Rights.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    #nullable restore
#line (1,8)-(1,27) "/Views/Shared/_AdminForms.cshtml"
using Mimerex.WebApp

#line default
#line hidden
#nullable disable
    ;
    #nullable restore
#line (3,3)-(4,20) "/Views/Shared/_AdminForms.cshtml"
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (1,1)-(2,25) "/Views/Shared/_AdminForms.cshtml"
using Mimerex.WebApp.TagHelpers;

#line default
#line hidden
#nullable disable

#nullable restore
#line (1,1)-(2,25) "/Views/Section/Rights.cshtml"
using System.Text.Encodings.Web;

#line default
#line hidden
#nullable disable

#nullable restore
#line (3,2)-(33,15) "/Views/Section/Rights.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (34,2)-(38,15) "/Views/Section/Rights.cshtml"
using Mimerex.WebApp.Resources;

#line default
#line hidden
#nullable disable

#nullable restore
#line (39,2)-(40,22) "/Views/Section/Rights.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (41,2)-(46,24) "/Views/Section/Rights.cshtml"
using Microsoft.AspNetCore.Builder;

#line default
#line hidden
#nullable disable

#nullable restore
#line (47,2)-(48,27) "/Views/Section/Rights.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (49,2)-(51,26) "/Views/Section/Rights.cshtml"
using Mimerex.API;

#line default
#line hidden
#nullable disable

#nullable restore
#line (53,3)-(53,24) "/Views/Section/Rights.cshtml"

#line default
#line hidden
#nullable disable

#nullable restore
#line (54,2)-(55,76) "/Views/Section/Rights.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
#nullable disable

#nullable restore
#line (56,2)-(58,25) "/Views/Section/Rights.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable

#nullable restore
#line (59,2)-(63,24) "/Views/Section/Rights.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable

#nullable restore
#line (64,2)-(65,30) "/Views/Section/Rights.cshtml"
using Microsoft.AspNetCore.Razor.TagHelpers;

#line default
#line hidden
#nullable disable
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"2bf85920790468b2df4928cbc2a0c9edd361c77e79fd127657f6a1065ce9ed4b", @"/Views/Section/Rights.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Section/Rights.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Section_Rights : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Rights.SectionRightsModel>
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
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
#nullable restore
#line (66,1)-(67,34) "/Views/Section/Rights.cshtml"
 
    Layout = "~/Views/Shared/_AdminForms.cshtml";
    ViewBag.Title = Model.SectionName + " - " + Localization.ServiceTeam;

    var popup = this.Context.GetParam("Popup") == "True"; 

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (72,1)-(76,1) "/Views/Section/Rights.cshtml"
 if (!popup) {
    
#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"page__title\">\r\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "2bf85920790468b2df4928cbc2a0c9edd361c77e79fd127657f6a1065ce9ed4b4665", async() => {
#nullable restore
#line (75,13)-(75,29) "/Views/Section/Rights.cshtml"
       Write(ViewBag.Title);

#line default
#line hidden
#nullable disable
            }

            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line (77,1)-(79,2) "/Views/Section/Rights.cshtml"
}
 

#line default
#line hidden
#nullable disable

            Write(
#nullable restore
#line (80,2)-(83,76) "/Views/Section/Rights.cshtml"
Html.DisplayFor(m => m.grid, "Grid", (object) new { 
    handleCommands = true, 
    setRelativeWidth = false,
    isAjax = true
}

#line default
#line hidden
#nullable disable
            ));
            WriteLiteral("\r\n\r\n");
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n<script language=\"javascript\">\r\n        var gridSettings = new GridSettings($(\'#");
                Write(
#nullable restore
#line (90,50)-(90,63) "/Views/Section/Rights.cshtml"
Model.grid.SafeName

#line default
#line hidden
#nullable disable
                );
                WriteLiteral(@"'));
        var sectionType = 1;

        var commandHandler = new MimerexCommandHandler({
            $grid: gridSettings.$grid,
            getCommandType: function (selectedRows) {
                if (selectedRows.length == 1) {
                    var jsonData = selectedRows[0].rowData;
                    return { type: 1005, param1: jsonData.iHdSectionRightsId, param2: null };
                }
                else if (selectedRows.length == 0) {
                    return { type: 1004, param1: null, param2: null };
                }
                else {
                    return { type: 1006, param1: null, param2: null };
                }
            }
        });

        function editRight(){
            var row = gridSettings.$grid.find("".highlight"");
            if(row.length == 1 ) {
                var jsonData = jQuery.parseJSON(row.attr('data-row'));
                ShowModalWindow(
                    '");
                Write(
#nullable restore
#line (112,21)-(112,86) "/Views/Section/Rights.cshtml"
Url.DefaultAction("EditRight", "Rights")

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\', { id: jsonData.iHdSectionRightsId, type: sectionType }, refreshGridAndSectionsFromPopup);\r\n            }\r\n        }\r\n\r\n        function removeRight(){\r\n            var row = gridSettings.$grid.find(\"" +
".highlight\");\r\n            if (row.length == 1) {\r\n                var jsonData = jQuery.parseJSON(row.attr(\'data-row\'));\r\n                ShowModalDialog([\r\n                        DialogButtonFactory.Destructive({ text: Localization[\'Remove2\'] }),\r\n                        DialogButtonFactory.CancelDestructive()\r\n                    ], Localization.DeleteSectionRight, Localization[\'Warning\'], function (result, params) {\r\n                    if (result === DialogButtons.Destructive) {\r\n                        $.post(\"");
                Write(
#nullable restore
#line (126,30)-(126,98) "/Views/Section/Rights.cshtml"
Url.DefaultAction("DeleteRight", "Rights")

#line default
#line hidden
#nullable disable
                );
                WriteLiteral(@""", { 'rightId': params.id }, function () {
                            refreshGridAndSectionsFromPopup();
                        });
                    }

                }, { id: jsonData.iHdSectionRightsId });
            }
        }

        function removeMultipleSectionRights() {
            var rows = gridSettings.$grid.find("".highlight"");
            var jsonData;
            var sectionRightsIds = [];
            $.each(rows, function (index, item) {
                jsonData = $(item).data('row');
                sectionRightsIds.push(jsonData.iHdSectionRightsId);
            })
            ShowModalDialog([
                        DialogButtonFactory.Destructive({ text: Localization['Remove2'] }),
                        DialogButtonFactory.CancelDestructive()
                    ], Localization.DeleteSectionRight, Localization['Warning'], function (result, params) {
                if (result === DialogButtons.Destructive) {
                    $.post(""");
                Write(
#nullable restore
#line (147,28)-(147,104) "/Views/Section/Rights.cshtml"
Url.DefaultAction("DeleteMultipleRights", "Rights")

#line default
#line hidden
#nullable disable
                );
                WriteLiteral(@""", { 'rightsIds': params.rights }, function () {
                        refreshGridAndSectionsFromPopup();
                    });
                }
            }, { rights: sectionRightsIds.join() });
        }

        function replaceAllRights() {
            ShowModalWindow(
                '");
                Write(
#nullable restore
#line (156,17)-(156,91) "/Views/Section/Rights.cshtml"
Url.DefaultAction("ReplaceAllSectionRights", "Rights")

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\', { sectionId: ");
                Write(
#nullable restore
#line (156,124)-(156,137) "/Views/Section/Rights.cshtml"
Model.SectionId

#line default
#line hidden
#nullable disable
                );
                WriteLiteral(", multiSelectedSectionsIds: \"\" }, refreshGridAndSectionsFromPopup);\r\n        }\r\n\r\n        function createRight(){\r\n            ShowModalWindow(\r\n                \'");
                Write(
#nullable restore
#line (160,17)-(160,85) "/Views/Section/Rights.cshtml"
Url.DefaultAction("CreateRight", "Rights")

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("\', { id: ");
                Write(
#nullable restore
#line (160,112)-(160,125) "/Views/Section/Rights.cshtml"
Model.SectionId

#line default
#line hidden
#nullable disable
                );
                WriteLiteral(", type: sectionType }, refreshGridAndSectionsFromPopup);\r\n        }\r\n\r\n        gridSettings.$grid.on(\'dblclickRow\', function (e, key, data) {\r\n            editRight();\r\n" +
                "        });\r\n</script>\r\n");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Rights.SectionRightsModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
