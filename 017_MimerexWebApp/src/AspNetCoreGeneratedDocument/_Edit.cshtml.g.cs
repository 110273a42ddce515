#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Admin_ObjectTemplates__Edit), @"mvc.1.0.view", @"/Views/Admin/ObjectTemplates/_Edit.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/Views/_ViewImports.cshtml"
using Mimerex.API;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/Views/_ViewImports.cshtml"
using Mimerex.Apps;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/Views/_ViewImports.cshtml"
using Mimerex.Context;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "/Views/_ViewImports.cshtml"
using Mimerex.Global;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/Views/_ViewImports.cshtml"
using Mimerex.WebApp.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "/Views/_ViewImports.cshtml"
using Mimerex.WebApp.Models.Admin;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "/Views/_ViewImports.cshtml"
using Mimerex.WebApp.Models.Admin.Settings;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "/Views/_ViewImports.cshtml"
using Mimerex.WebApp.Models.Chatbot;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "/Views/_ViewImports.cshtml"
using Mimerex.WebApp.Models.Objects;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 30 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 31 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 32 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 33 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 34 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 35 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 36 "/Views/_ViewImports.cshtml"
using Mimerex.WebApp.Resources;

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "/Views/_ViewImports.cshtml"
using Mimerex.WebApp.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 38 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 39 "/Views/_ViewImports.cshtml"
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
#nullable disable
#nullable restore
#line 40 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 41 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 42 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 43 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 44 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 45 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 46 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 47 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 48 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 49 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"c2850f70154611bb4bdd3d9cb962796527353cffe6d11dfa1c8f4a4682633363", @"/Views/Admin/ObjectTemplates/_Edit.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/ObjectTemplates/_Edit.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Admin_ObjectTemplates__Edit : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<EditObjectTemplateModel>
    #nullable disable
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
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
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 3 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
  
    bool hasRights = PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager();
    bool cantEditType = !Model.CanEditObjectType && !Model.Multiselect;
    bool isPopup = ViewBag.isPopup != null ? ViewBag.isPopup : ViewContext.HttpContext.GetParam("Popup") == "True";

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
    ViewBag.Title = Localization.ObjectTemplate;
    Layout = "~/Views/Shared/_AdminForms.cshtml";

    // Kontrola, či sa upravuje 1 alebo viac záznamov (šablóny)
    int count = Model.TemplateIds.Split(',').Count();

    string contr,
           action;
    action = "Edit";
    contr = "ObjectTemplates";

    bool canShowObjectTypeDetails = !cantEditType && hasRights && !Model.IsSingleTemplate;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 31 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
 using (Html.BeginForm(action, contr, FormMethod.Post, new { id = "EditTemplateForm" }))
{
    
#line default
#line hidden
#nullable disable
#nullable restore
#line 32 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
Write(Html.AntiForgeryToken());

#line default
#line hidden
#nullable disable
#nullable restore
#line 32 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
          Write(Html.ValidationSummaryBootstrap());

#line default
#line hidden
#nullable disable
#nullable restore
#line 33 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
Write(Html.HiddenFor(m => m.TemplateIds));

#line default
#line hidden
#nullable disable
#nullable restore
#line 34 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
Write(Html.HiddenFor(m => m.CanEditObjectType));

#line default
#line hidden
#nullable disable
#nullable restore
#line 35 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
Write(Html.HiddenFor(m => m.IsSingleTemplate));

#line default
#line hidden
#nullable disable
#nullable restore
#line 36 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
Write(Html.HiddenFor(m => isPopup));

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"col-md-12 no-col-padding form-col\">\r\n");
#nullable restore
#line 38 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
         if (isPopup == false)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"page__title\">\r\n                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c2850f70154611bb4bdd3d9cb962796527353cffe6d11dfa1c8f4a46826333636964", async() => {
#nullable restore
#line 41 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
Write(ViewBag.Title);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
#nullable restore
#line 41 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
                    __Mimerex_WebApp_TagHelpers_Text.Intent = TextIntent.pageTitle;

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
            WriteLiteral("\r\n            </div>\r\n");
#nullable restore
#line 43 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 44 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
         if (count > 1)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t<label>");
#nullable restore
#line 46 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
       Write(Localization.SelectedObjects);

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
#nullable restore
#line 46 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
                                        Write(count);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 47 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"form-group edit-object-type-fields\">\r\n\t\t\t<label>");
#nullable restore
#line 49 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
      Write(Localization.ObjectType);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <div class=\"clearBoth\">\r\n                ");
#nullable restore
#line 51 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
           Write(Html.EditorFor(m => m.TypeId, "Device", new { isReadOnlyField = cantEditType, isDisabled = cantEditType, isRequired = false, sugestAction = Url.DefaultAction("SuggestObjectClasses", "ObjectTemplates", new { typeId = Model.TypeId }), isScriptLoaded = false, model = Model, autofocus = "autofocus", hasRights = hasRights }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n\r\n");
#nullable restore
#line 54 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
             if (Model.CanEditObjectType == false)
            {
                if (Model.Multiselect == true)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"row admin-row form-group\">\r\n                        ");
#nullable restore
#line 57 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
                   Write(Localization.CannotChangeObjectTypeMultiSelect);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n");
#nullable restore
#line 59 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"row admin-row form-group\">\r\n                        ");
#nullable restore
#line 62 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
                   Write(Localization.CannotChangeObjectTypeSingleSelect);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n");
#nullable restore
#line 64 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
                }
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 66 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
             if (Model.Multiselect == false)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"form-group edit-object-type-fields\">\r\n                    ");
#nullable restore
#line 68 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
               Write(Html.EditorFor(m => m.DefaultTemplate, "BoolField", new { label = Localization.DefaultObjectTemplate, isReadOnlyField = !Model.CanEditObjectType }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n");
#nullable restore
#line 70 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n\r\n");
#nullable restore
#line 73 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
         if (canShowObjectTypeDetails)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"form-group paddingTop10\">\r\n                ");
#nullable restore
#line 75 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
           Write(Html.EditorFor(m => m.CreateNewObjectType, "BoolField", new { label = Localization.CreateNewObjectType }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n");
#nullable restore
#line 77 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"form-group create-object-type-fields\"");
            BeginWriteAttribute("style", " style=\"", 3087, "\"", 3180, 2);
            WriteAttributeValue("", 3095, "display:", 3095, 8, true);
#nullable restore
#line 78 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
WriteAttributeValue("", 3103, Model.CreateNewObjectType && canShowObjectTypeDetails ? "block" : "none", 3103, 77, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            ");
#nullable restore
#line 79 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
       Write(Html.EditorFor(m => m.ObjectType, "ObjectTypeDetails"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n\r\n        <div class=\"admin-form-section-area\">\r\n            <div class=\"form-buttons\">\r\n                <button tabindex=\"1\" type=\"submit\" class=\"btn btn-primary\"");
            BeginWriteAttribute("value", " value=\"", 3432, "\"", 3440, 0);
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 82 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
                                                                                                                     Write(Localization.Ok);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
#nullable restore
#line 86 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    <script>\r\n        $(\'#EditTemplateForm\').submit(function () {\r\n            $(\"input:checkbox\").prop(\"disabled\", false);\r\n            $(\'input[name=\"TypeId\"]\').prop(\"disabled\", false);\r\n\r\n            if ($(\'input[type=checkbox][name=CreateNewObjectType]\').prop(\'checked\')) {\r\n                $(\'#TypeId\').val(\'");
#nullable restore
#line 96 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
                            Write(Model.TypeId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\');\r\n                $(\'#DefaultTemplate\').prop(\'checked\', \'");
#nullable restore
#line 97 "/Views/Admin/ObjectTemplates/_Edit.cshtml"
                                                   Write(Model.DefaultTemplate);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"'.toLowerCase() === 'true');
            }
        });

        $('input[type=checkbox][name=CreateNewObjectType]').on('change', function () {
            if ($(this).prop('checked')) {
                $('.create-object-type-fields').slideDown(200);
                $('.edit-object-type-fields').slideUp(200);
            }
            else {
                $('.create-object-type-fields').slideUp(200);
                $('.edit-object-type-fields').slideDown(200);
            }
        });
    </script>
");
            }
            );
            WriteLiteral("\r\n\r\n\r\n");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<EditObjectTemplateModel> Html { get; private set; } = default!;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
