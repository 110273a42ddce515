#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Act_Index), @"mvc.1.0.view", @"/Views/Act/Index.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Mimerex.API.Common;
    
    #line default
    
    #line default
    using Mimerex.Context;
    
    #line default
    using Mimerex.Global;
    
    #line default
    using Mimerex.WebApp.Infrastructure;
    
    #line default
    
    #line default
    using Mimerex.WebApp.Models;
    
    #line default
    
    #line default
    using Mimerex.WebApp.Models.Common;
    
    #line default
    using Mimerex.WebApp.Models.Database;
    
    #line default
    
    #line default
    
    #line default
    using Mimerex.WebApp.Models.Groups;
    
    #line default
    
    #line default
    using Mimerex.WebApp.Models.Settings;
    
    #line default
    using Mimerex.WebApp.Resources;
    
    #line default
    using Mimerex.WebApp.Views;
    
    #line default
    
    #line default
    using Microsoft.AspNetCore.Mvc;
    
    #line default
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    
    #line default
    using System;
    
    #line default
    
    #line default
    
    #line default
    using System.Linq;
    
    #line default
    using System.Linq.Expressions;
    
    #line default
    
    #line default
    using System.Threading.Tasks;
    
    #line 1 "/Areas/Web/Views/_ViewImports.cshtml"
    using Mimerex.API.Common;

    #line default
    #line hidden
    #line 2 "/Areas/Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 3 "/Areas/Web/Views/_ViewImports.cshtml"
    using Mimerex.Context;

    #line default
    #line hidden
    #line 4 "/Areas/Web/Views/_ViewImports.cshtml"
    using Mimerex.Global;

    #line default
    #line hidden
    #line 5 "/Areas/Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 6 "/Areas/Web/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models;

    #line default
    #line hidden
    #line 7 "/Areas/Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 8 "/Areas/Web/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Common;

    #line default
    #line hidden
    #line 9 "/Areas/Web/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Database;

    #line default
    #line hidden
    #line 10 "/Areas/Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 11 "/Areas/Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 12 "/Areas/Web/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Groups;

    #line default
    #line hidden
    #line 13 "/Areas/Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 14 "/Areas/Web/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Settings;

    #line default
    #line hidden
    #line 15 "/Areas/Web/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Resources;

    #line default
    #line hidden
    #line 16 "/Areas/Web/Views/_ViewImports.cshtml"
    using Mimerex.WebApp.Views;

    #line default
    #line hidden
    #line 17 "/Areas/Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"30cfb47eb38029927ba70e0c022dec17227accc6c3a4de9e6504f27c80c533c9", @"/Views/Act/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Act/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Act_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.ActDetailModel>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_Portrait", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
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
        private global::Mimerex.WebApp.TagHelpers.BackNavigation __Mimerex_WebApp_TagHelpers_BackNavigation;
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 3 "/Areas/Web/Views/Act/Index.cshtml"
  
    ViewBag.Title = Model.ActKind + @" - " + Model.TicketName;
    string[] ImageExt = { ".jpg", ".gif", ".png", ".bmp", ".jpeg" };
    var attachments = tDocument.GetByAct(Model.iActId ?? 0, false, true);

    var toNames = string.IsNullOrEmpty(Model.sActToEmail) ? Model.sActTo : $@"{Model.sActTo} <{Model.sActToEmail}>";

    if (Model.liActHdTicketApprovalItemId != null)
        attachments = tDocument.GetByApprovalItemId((int)Model.liActHdTicketApprovalItemId, false, true);

#line default
#line hidden
#nullable disable

#nullable restore
#line 9 "/Areas/Web/Views/Act/Index.cshtml"
      
        if (ViewBag.ShowNavigation)
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("    <div class=\"page__title\">\r\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-back-navigation", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "30cfb47eb38029927ba70e0c022dec17227accc6c3a4de9e6504f27c80c533c96226", async() => {
            }
            );
            __Mimerex_WebApp_TagHelpers_BackNavigation = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.BackNavigation>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_BackNavigation);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 17 "/Areas/Web/Views/Act/Index.cshtml"
              WriteLiteral(Url.DefaultAction("Index", "Ticket", new { id = Model.liActHdTicketId }));

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Mimerex_WebApp_TagHelpers_BackNavigation.Href = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("href", __Mimerex_WebApp_TagHelpers_BackNavigation.Href, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "title", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 18 "/Areas/Web/Views/Act/Index.cshtml"
AddHtmlAttributeValue("", 1080, Model.FullTicketName, 1080, 21, false);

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
            WriteLiteral("\r\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "30cfb47eb38029927ba70e0c022dec17227accc6c3a4de9e6504f27c80c533c98302", async() => {
#nullable restore
#line 20 "/Areas/Web/Views/Act/Index.cshtml"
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
#line 23 "/Areas/Web/Views/Act/Index.cshtml"
        }
    

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n<mimerex-card size=\"large\">\r\n    <div class=\"act-detail-wrapper\">\r\n");
#nullable restore
#line 28 "/Areas/Web/Views/Act/Index.cshtml"
         if (ActivationHelper.IsAutomaticContentTranslationActivated)
        {

#line default
#line hidden
#nullable disable

#nullable restore
#line 30 "/Areas/Web/Views/Act/Index.cshtml"
       Write(Html.ValidationMessage("TranslationError"));

#line default
#line hidden
#nullable disable

#nullable restore
#line 30 "/Areas/Web/Views/Act/Index.cshtml"
                                                       
        }

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line 32 "/Areas/Web/Views/Act/Index.cshtml"
         if (ActivationHelper.IsAutomaticContentTranslationActivated && Model.IsAutomaticallyTranslated)
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <fluent-message-bar intent=\"info\" class=\"act-detail__translation-info\">\r\n                <div slot=\"icon\" class=\"fluent-message-bar__icon--info\">\r\n                    <div");
            BeginWriteAttribute("class", " class=\"", 1709, "\"", 1756, 2);
            WriteAttributeValue("", 1717, "icon-ic_fluent_", 1717, 15, true);
#nullable restore
#line 35 "/Areas/Web/Views/Act/Index.cshtml"
WriteAttributeValue("", 1732, "translate_20_regular", 1732, 24, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                </div>\r\n                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "30cfb47eb38029927ba70e0c022dec17227accc6c3a4de9e6504f27c80c533c911775", async() => {
                WriteLiteral("\r\n                    ");
#nullable restore
#line 38 "/Areas/Web/Views/Act/Index.cshtml"
               Write(Localization.Info);

#line default
#line hidden
#nullable disable
                WriteLiteral(": ");
#nullable restore
#line 38 "/Areas/Web/Views/Act/Index.cshtml"
                                   Write(Localization.TextIsAutomaticallyTranslated);

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                ");
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.normal;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                <fluent-button size=\"small\" onclick=\"showOriginal()\" slot=\"actions\">");
#nullable restore
#line 38 "/Areas/Web/Views/Act/Index.cshtml"
          Write(Localization.ShowOriginal);

#line default
#line hidden
#nullable disable
            WriteLiteral("</fluent-button>\r\n            </fluent-message-bar>\r\n");
#nullable restore
#line 40 "/Areas/Web/Views/Act/Index.cshtml"
        }

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n        <div class=\"act-detail-header\">\r\n            <div class=\"act-detail-header__main-row\">\r\n                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "30cfb47eb38029927ba70e0c022dec17227accc6c3a4de9e6504f27c80c533c914380", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = new Mimerex.WebApp.Models.Common.PortraitModel(Model.sActFrom, string.IsNullOrEmpty(Model.AuthorPortraitHash) || Model.liActFromPersonId == null, Model.liActFromPersonId ?? Mimerex.API.Common.Person.GetSystem().iPersonId, Mimerex.WebApp.Models.Common.PortraitModel.PortraitSizeEnum.Size40, null, null, null, Model.liActFromPersonId != null, false, default);
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                <div class=\"act-detail-header-basic-info\">\r\n                    <div class=\"act-detail-act-created\">\r\n                        ");
#nullable restore
#line 64 "/Areas/Web/Views/Act/Index.cshtml"
                   Write(Html.DisplayFor(m => m.dAct.Value, "DateTimeField", new { autoyearHtml = true, autoYearDropDown = true }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                    </div>\r\n                    <div class=\"act-detail-author-name\">\r\n");
#nullable restore
#line 67 "/Areas/Web/Views/Act/Index.cshtml"
                        string custLink;

                        if (Model.iActId.HasValue)
                        {
                            custLink = Url.DefaultAction("Detail", "Person", new { actId = Model.iActId, tab = "general" });
                        }
                        else if (Model.liActFromPersonId.HasValue)
                        {
                            custLink = Url.DefaultAction("Detail", "Person", new { Id = Model.liActFromPersonId, tab = "general" });
                        }
                        else
                        {
                            custLink = string.Empty;
                        }

                        if (!string.IsNullOrEmpty(custLink))
                        {

#line default
#line hidden
#nullable disable

            WriteLiteral("                            <a tabindex=\"1\"");
            BeginWriteAttribute("href", " href=\"", 3530, "\"", 3541, 1);
#nullable restore
#line 82 "/Areas/Web/Views/Act/Index.cshtml"
WriteAttributeValue("", 3537, custLink, 3537, 4, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"undecorated-link text-gray dont-show-shimmer\" data-type=\"detail-selectedValue\">");
#nullable restore
#line 82 "/Areas/Web/Views/Act/Index.cshtml"
                                    Write(Model.sActFrom);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\r\n");
#nullable restore
#line 83 "/Areas/Web/Views/Act/Index.cshtml"
                        }
                        else
                        {

#line default
#line hidden
#nullable disable

#nullable restore
#line 85 "/Areas/Web/Views/Act/Index.cshtml"
                   Write(Model.sActFrom);

#line default
#line hidden
#nullable disable

#nullable restore
#line 85 "/Areas/Web/Views/Act/Index.cshtml"
                                       
                        }
                    

#line default
#line hidden
#nullable disable

            WriteLiteral("                    </div>\r\n                    <div class=\"act-detail-act-name\">\r\n                        <div class=\"act-detail-act-name-text\">\r\n                            ");
#nullable restore
#line 91 "/Areas/Web/Views/Act/Index.cshtml"
                       Write(Html.DisplayFor(m => m.liActKindId, "ActIcon"));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                            ");
#nullable restore
#line 92 "/Areas/Web/Views/Act/Index.cshtml"
                       Write(Model.sAct);

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                        </div>\r\n");
#nullable restore
#line 94 "/Areas/Web/Views/Act/Index.cshtml"
                         if (Model.DarkMode)
                        {

#line default
#line hidden
#nullable disable

            WriteLiteral("                            <div class=\"navigation-bar-command-act navbar-right\">\r\n                                <a");
            BeginWriteAttribute("title", " title=\"", 4293, "\"", 4339, 1);
#nullable restore
#line 96 "/Areas/Web/Views/Act/Index.cshtml"
WriteAttributeValue("", 4301, Localization.ViewWithALightBackground, 4301, 38, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" tabindex=\"1\" onclick=\"changeActTheme(this);\">\r\n                                    <div class=\"command-icon-act\">\r\n                                        <div class=\"command-img icon-ic_fluent_weather_sunny_20_regular\"></div>\r\n                                    </div>\r\n                                </a>\r\n                            </div>\r\n");
#nullable restore
#line 101 "/Areas/Web/Views/Act/Index.cshtml"
                        }

#line default
#line hidden
#nullable disable

            WriteLiteral("                    </div>\r\n\r\n                </div>\r\n            </div>\r\n            <table class=\"act-detail-act-correspondents-wrapper\">\r\n");
#nullable restore
#line 108 "/Areas/Web/Views/Act/Index.cshtml"
                 if (!string.IsNullOrEmpty(Model.sActTo))
                { 

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <tr>\r\n                        <td class=\"act-detail-act-correspondents-name\">");
#nullable restore
#line 110 "/Areas/Web/Views/Act/Index.cshtml"
                                                                  Write(Localization.ToColon);

#line default
#line hidden
#nullable disable

            WriteLiteral("</td>\r\n                        <td>");
#nullable restore
#line 111 "/Areas/Web/Views/Act/Index.cshtml"
                       Write(Html.DisplayFor(m => toNames, "PersonField", new { emailLink = false, skipLastSeparator = true, separator = @"; " }));

#line default
#line hidden
#nullable disable

            WriteLiteral("</td>\r\n                    </tr>\r\n");
#nullable restore
#line 113 "/Areas/Web/Views/Act/Index.cshtml"
                }

#line default
#line hidden
#nullable disable

#nullable restore
#line 114 "/Areas/Web/Views/Act/Index.cshtml"
                 if (!string.IsNullOrEmpty(Model.sActCc))
                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <tr>\r\n                        <td class=\"act-detail-act-correspondents-name\">");
#nullable restore
#line 116 "/Areas/Web/Views/Act/Index.cshtml"
                                                                  Write(Localization.CopyColon);

#line default
#line hidden
#nullable disable

            WriteLiteral("</td>\r\n                        <td>");
#nullable restore
#line 117 "/Areas/Web/Views/Act/Index.cshtml"
                       Write(Html.DisplayFor(m => m.sActCc, "PersonField", new { emailLink = false, skipLastSeparator = true, separator = @"; " }));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                    </tr>\r\n");
#nullable restore
#line 119 "/Areas/Web/Views/Act/Index.cshtml"
                }

#line default
#line hidden
#nullable disable

#nullable restore
#line 120 "/Areas/Web/Views/Act/Index.cshtml"
                 if (attachments != null && attachments.Count() > 0)
                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <tr>\r\n                        <td class=\"act-detail-act-correspondents-name\">");
#nullable restore
#line 122 "/Areas/Web/Views/Act/Index.cshtml"
                                                                  Write(Localization.AttachmentsColon);

#line default
#line hidden
#nullable disable

            WriteLiteral("</td>\r\n                        <td>\r\n                            <div class=\"image-previews no-top-margin-important\">\r\n");
#nullable restore
#line 125 "/Areas/Web/Views/Act/Index.cshtml"
                                 foreach (var doc in attachments.Where(d => d.sDocument.EndsWithAnyIgnoreCase(ImageExt)))
                                {

#line default
#line hidden
#nullable disable

#nullable restore
#line 127 "/Areas/Web/Views/Act/Index.cshtml"
                               Write(Html.DisplayFor(m => doc, "ImagePreview", new { showAttachmentMenu = true }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 127 "/Areas/Web/Views/Act/Index.cshtml"
                                                                                                                  
                                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                            </div>\r\n                            <div class=\"clearBoth\"></div>\r\n");
#nullable restore
#line 130 "/Areas/Web/Views/Act/Index.cshtml"
                             foreach (var doc in attachments)
                            {

#line default
#line hidden
#nullable disable

#nullable restore
#line 132 "/Areas/Web/Views/Act/Index.cshtml"
                           Write(Html.DisplayFor(m => doc, "DocumentLink", new { joinText = @" ", showAttachmentMenu = true }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 132 "/Areas/Web/Views/Act/Index.cshtml"
                                                                                                                               
                            }

#line default
#line hidden
#nullable disable

            WriteLiteral("                        </td>\r\n                    </tr>\r\n");
#nullable restore
#line 135 "/Areas/Web/Views/Act/Index.cshtml"
                }

#line default
#line hidden
#nullable disable

            WriteLiteral("            </table>\r\n        </div>\r\n        <div class=\"act-detail-body\">\r\n            <div class=\"act-detail-body-text\">\r\n                ");
#nullable restore
#line 140 "/Areas/Web/Views/Act/Index.cshtml"
           Write(Html.DisplayFor(m => m.ActText, "ActContent", new { ovewflow = Model.Ovewflow, showShrinkerGradient = Model.liActKindId == 1, actId = Model.iActId, actHdApprovalItemId = Model.liActHdTicketApprovalItemId, IsHtml = Model.IsHtml }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n            </div>\r\n        </div>\r\n        <div class=\"act-detail-footer\">\r\n            ");
#nullable restore
#line 144 "/Areas/Web/Views/Act/Index.cshtml"
       Write(Html.DisplayFor(m => m, "Cost"));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</mimerex-card>\r\n\r\n");
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    <script>\r\n        $(document).ready(function () {\r\n            loadActContent(\'");
#nullable restore
#line 151 "/Areas/Web/Views/Act/Index.cshtml"
                       Write(Newtonsoft.Json.JsonConvert.SerializeObject(Model.IsAutomaticallyTranslated));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"');
        });

        function deleteSucceededCallback(actId) {
            window.location.href = '");
#nullable restore
#line 155 "/Areas/Web/Views/Act/Index.cshtml"
                               Write(Url.DefaultAction("Index", "Ticket", new { Id = Model.liActHdTicketId }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"';
            var shimmerOptions = {
                win: null,
                url: null,
                isPopup: false
            }
            loadingShimmer($('.layout_body_content'), shimmerOptions);
        }

        function showOriginal() {
            window.location.href = '");
#nullable restore
#line 166 "/Areas/Web/Views/Act/Index.cshtml"
                               Write(Url.DefaultAction("Index", "Act", new { Id = Model.iActId }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"';
            var shimmerOptions = {
                win: null,
                url: null,
                isPopup: false
            }
            loadingShimmer($('.layout_body_content'), shimmerOptions);
        }
    </script>
");
            }
            );
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.ActDetailModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
