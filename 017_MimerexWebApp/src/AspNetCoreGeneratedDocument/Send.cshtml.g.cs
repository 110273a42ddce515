#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_ProviderNews_Send), @"mvc.1.0.view", @"/Views/ProviderNews/Send.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using Resources = Mimerex.WebApp.Resources;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor.TagHelpers;
    using global::Mimerex.WebApp.TagHelpers;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"a09451db98096f7b8d90a7555114e060359f9aba79b58a4b2fce5d7929a79b37", @"/Views/ProviderNews/Send.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/ProviderNews/Send.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_ProviderNews_Send : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.ProviderNewsSendModel>
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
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
        public override async Task ExecuteAsync()
        {
#nullable restore
#line 1 "/Views/ProviderNews/Send.cshtml"
  
	Layout = "~/Views/News/_NewsAction.cshtml";
	Model.Popup = Context.GetParam("Popup") == "True";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 5 "/Views/ProviderNews/Send.cshtml"
 using (Html.BeginForm("Send", "ProviderNews", FormMethod.Post))
    { 
#line default
#line hidden
#nullable disable
             Write(Html.AntiForgeryToken());
#nullable restore
#line 6 "/Views/ProviderNews/Send.cshtml"
                         
#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/Views/ProviderNews/Send.cshtml"
                            Write(Html.ValidationSummaryBootstrap(true));

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/Views/ProviderNews/Send.cshtml"
                                                                   
#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/Views/ProviderNews/Send.cshtml"
                                                                      Write(Html.HiddenFor(m => m.NewsId));

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/Views/ProviderNews/Send.cshtml"
                                                                                                          
#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/Views/ProviderNews/Send.cshtml"
                                                                                                             Write(Html.Hidden("Popup"));

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"page__title\">\r\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a09451db98096f7b8d90a7555114e060359f9aba79b58a4b2fce5d7929a79b375676", async() => {
#nullable restore
#line 8 "/Views/ProviderNews/Send.cshtml"
                  Write(ViewBag.Heading);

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
            WriteLiteral(@"    <div class=""col-md-12 no-col-padding form-col paddingTopSmall"">
        <div class=""form-group"">
            <div class=""form-col"">
                ");
#nullable restore
#line 16 "/Views/ProviderNews/Send.cshtml"
           Write(Html.RadioButtonFor(m => m.SendTo, ProviderNewsSendModel.RecipientsKind.Administrators, new { id = ProviderNewsSendModel.RecipientsKind.Administrators, tabindex = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 17 "/Views/ProviderNews/Send.cshtml"
           Write(Html.LabelFor(m => m.SendTo, Resources.Localization.JustToAdministrators, new { For = ProviderNewsSendModel.RecipientsKind.Administrators, @class = "label-no-colon cursor-pointer" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
            </div>
            <div class=""form-col"">
                ");
#nullable restore
#line 20 "/Views/ProviderNews/Send.cshtml"
           Write(Html.RadioButtonFor(m => m.SendTo, ProviderNewsSendModel.RecipientsKind.AllUsers, new { id = ProviderNewsSendModel.RecipientsKind.AllUsers, tabindex = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 21 "/Views/ProviderNews/Send.cshtml"
           Write(Html.LabelFor(m => m.SendTo, Resources.Localization.ToAllUsers, new { For = ProviderNewsSendModel.RecipientsKind.AllUsers, @class = "label-no-colon cursor-pointer" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
            </div>
        </div>

        <div class=""form-buttons"">
            <button tabindex=""1"" type=""submit"" class=""btn btn-primary""");
            BeginWriteAttribute("value", " value=\"", 1693, "\"", 1701, 0);
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 25 "/Views/ProviderNews/Send.cshtml"
                                                                                  Write(Resources.Localization.Send);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n        </div>\r\n    </div>\r\n");
#nullable restore
#line 27 "/Views/ProviderNews/Send.cshtml"
    } 

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            DefineSection("scripts_action", async() => {
                WriteLiteral("\r\n\r\n");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.ProviderNewsSendModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
