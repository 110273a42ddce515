#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Print__PrintEditObjectDetail), @"mvc.1.0.view", @"/Views/AM/Print/_PrintEditObjectDetail.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    using Mimerex;
    using Mimerex.API;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Controllers;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Resources;
    using Microsoft.AspNetCore.Authentication;
    #nullable restore
    #line 4 "_PrintEditObjectDetail.cshtml"
    using Mimerex.API.AM.Model.Print;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 5 "_PrintEditObjectDetail.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 7 "_PrintEditObjectDetail.cshtml"
    using Mimerex.Global;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 8 "_PrintEditObjectDetail.cshtml"
    using Mimerex.Context;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 11 "_PrintEditObjectDetail.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 13 "_PrintEditObjectDetail.cshtml"
    using Mimerex.WebApp.Controllers.AM;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 15 "_PrintEditObjectDetail.cshtml"
    using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 16 "_PrintEditObjectDetail.cshtml"
    using Mimerex.WebApp.Models;

#line default
#line hidden
    #nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"da668fecb46a556ff0703e01c1daeebc0f458d22d1ab22c8fdd36468031c597d", @"/Views/AM/Print/_PrintEditObjectDetail.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/AM/Print/_PrintEditObjectDetail.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_AM_Print__PrintEditObjectDetail : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<
#nullable restore
#line 3 "_PrintEditObjectDetail.cshtml"
PrintTemplateTransferObject

#line default
#line hidden
#nullable disable
    >
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_ModalHeader", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "da668fecb46a556ff0703e01c1daeebc0f458d22d1ab22c8fdd36468031c597d4829", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = 
#nullable restore
#line 7 "_PrintEditObjectDetail.cshtml"
                             new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData) {{ "modalTitle", ((ViewBag.Type == "HandingOver") ? Localization.HandingOverPerson : Localization.Recipient) }}

#line default
#line hidden
#nullable disable
            ;
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n<div class=\"modal-dialog__content__wrapper\">\r\n");
#nullable restore
#line 11 "_PrintEditObjectDetail.cshtml"
     using (Html.BeginForm("TransferInnerSelectUser", "PrintReportTemplates", FormMethod.Post, new { id = "form" }))
    {
        
#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "_PrintEditObjectDetail.cshtml"
   Write(Html.AntiForgeryToken());

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "_PrintEditObjectDetail.cshtml"
                                 

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "_PrintEditObjectDetail.cshtml"
   Write(Html.ValidationSummaryBootstrap(true));

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"form-group col-md-12 objecttype-user objecttype-org\">\r\n            ");
#nullable restore
#line 16 "_PrintEditObjectDetail.cshtml"
       Write(Html.EditorFor(m => m.ObjectId, "Node", new { placeholder = (ViewBag.ObjectClass == "user") ? Localization.Person : Localization.Organization, model = Model, ajaxUrl = Url.DefaultAction((ViewBag.ObjectClass == "user") ? "SuggestAmUsers" : "SuggestAmOrganizations", "Objects") }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n        <div class=\"form-group col-md-12 objecttype-user\">\r\n            ");
#nullable restore
#line 19 "_PrintEditObjectDetail.cshtml"
       Write(Html.EditorFor(m => m.PersonalNumber, "StringField", new { placeholder = Localization.PersonalNumber }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n        <div class=\"form-group col-md-12 objecttype-user objecttype-org\">\r\n");
#nullable restore
#line 22 "_PrintEditObjectDetail.cshtml"
            if ((ViewBag.ObjectClass == "user"))
            {
                
#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "_PrintEditObjectDetail.cshtml"
           Write(Html.EditorFor(m => m.Location, "StringField", new { placeholder = Localization.Location }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "_PrintEditObjectDetail.cshtml"
                                                                                                           
            }
            else
            {
                
#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "_PrintEditObjectDetail.cshtml"
           Write(Html.EditorFor(m => m.Location, "StringField", new { textBoxClasses = "form-control resizable-box ui-resizable", placeholder = Localization.Address, isEnabled = false, isMultiline = true }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "_PrintEditObjectDetail.cshtml"
                                                                                                                                                                                                      
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n");
#nullable restore
#line 29 "_PrintEditObjectDetail.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n\r\n<fluent-button slot=\"action\" appearance=\"primary\" onclick=\"save();\">");
#nullable restore
#line 31 "_PrintEditObjectDetail.cshtml"
                                                       Write(Localization.Save);

#line default
#line hidden
#nullable disable
            WriteLiteral("</fluent-button>\r\n<fluent-button slot=\"action\" onclick=\"closeModalDialog(this);\">");
#nullable restore
#line 32 "_PrintEditObjectDetail.cshtml"
                                                                       Write(Localization.Cancel);

#line default
#line hidden
#nullable disable
            WriteLiteral("</fluent-button>\r\n\r\n");
#nullable restore
#line 34 "_PrintEditObjectDetail.cshtml"
Write(Html.HiddenFor(m => m.Name));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"

<script>
    $(document).ready(function () {
        setTimeout(function () {
            if ($(""#ObjectId"").val() == 0 && $(""#Name"").val() != """")
                $(""input[name=ObjectId_Suggest]"").val($(""#Name"").val());
        }, 100);

        $('.objecttype-user').hide();
        $('.objecttype-org').hide();
        if (""");
#nullable restore
#line 45 "_PrintEditObjectDetail.cshtml"
      Write(ViewBag.ObjectClass);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" == \"user\") {\r\n            $(\'.objecttype-user\').show();\r\n        }\r\n        else {\r\n            $(\'.objecttype-org\').show();\r\n        }\r\n\r\n    });\r\n\r\n    function save() {\r\n        if ($(\"#ObjectId\").val() == \"\" && $(\"input[name=ObjectId_Suggest]\").val() != \"\") {\r\n            $(\"#Name\").val($(\"input[name=ObjectId_Suggest]\").val());\r\n            $(\"#ObjectId\").val(0);\r\n        }\r\n\r\n        if (\"");
#nullable restore
#line 58 "_PrintEditObjectDetail.cshtml"
      Write(ViewBag.ObjectClass);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" == \"user\") {\r\n            if (\"");
#nullable restore
#line 59 "_PrintEditObjectDetail.cshtml"
          Write(ViewBag.Type);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" == \"HandingOver\") {\r\n                handingOverUserHelper.set($(\"#ObjectId\").val(), $(\"#Name\").val(), $(\"#PersonalNumber\").val(), $(\"#Location\").val());\r\n            }\r\n            else {\r\n                recipientUserHelper.set($(\"#ObjectId\").val(), $(\"#Name\").val(), $(\"#PersonalNumber\").val(), $(\"#Location\").val());\r\n            }\r\n        }\r\n        else {\r\n            if (\"");
#nullable restore
#line 66 "_PrintEditObjectDetail.cshtml"
          Write(ViewBag.Type);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" == \"HandingOver\") {\r\n                handingOverOrgHelper.set($(\"#ObjectId\").val(), $(\"#Name\").val(), \"\", $(\"#Location\").val());\r\n            }\r\n            else {\r\n                recipientOrgHelper.set($(\"#ObjectId\").val(), $(\"#Name\").val(), \"\", $(\"#Location\").val());\r\n            }\r\n        }\r\n        closeModalDialog(\'.modal-dialog__content\');\r\n    }\r\n\r\n    $(\'input[name=ObjectId]\').on(\'selectionmodified.mimerex\', function (e, selection) {\r\n        if (selection.length > 0) {\r\n            $(\"input[name=\'ObjectId\']\").val(selection[0].Id);\r\n            $(\"input[name=\'ObjectId\']\").suggestionbox(\'refreshValues\');\r\n            $(\"#Name\").val(selection[0].Name);\r\n            $(\"#PersonalNumber\").val(selection[0].PersonalNumber);\r\n            if (\"");
#nullable restore
#line 80 "_PrintEditObjectDetail.cshtml"
          Write(ViewBag.ObjectClass);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" == \"user\") {\r\n                $(\"#Location\").val(selection[0].Location);\r\n            }\r\n            else {\r\n                $(\"#Location\").val(selection[0].Location == null ? \"\" : selection[0].Location.replace(/;/g, \'\\r\\n\'));\r\n                $(\'#Location\').attr(\'disabled\', \'disabled\');\r\n            }\r\n        } else {\r\n            $(\"#Name\").val(\"\");\r\n            $(\"#PersonalNumber\").val(\"\");\r\n            $(\"#Location\").val(\"\");\r\n            $(\'#Location\').removeAttr(\'disabled\');\r\n        }\r\n    });\r\n</script>");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<
#nullable restore
#line 3 "_PrintEditObjectDetail.cshtml"
PrintTemplateTransferObject

#line default
#line hidden
#nullable disable
        > Html { get; private set; }
    }
}
#pragma warning restore 1591
