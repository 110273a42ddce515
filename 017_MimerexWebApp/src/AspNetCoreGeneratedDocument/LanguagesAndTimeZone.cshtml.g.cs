#pragma warning disable 1591
#pragma warning disable 1998

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Settings_LanguagesAndTimeZone), @"mvc.1.0.view", @"/Views/Settings/LanguagesAndTimeZone.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::Microsoft.AspNetCore.Mvc.Razor.Internal;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor.Hosting;
    using global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using global::Microsoft.AspNetCore.Razor.TagHelpers;
    using global::Mimerex.WebApp.Infrastructure;
    using global::Mimerex.WebApp.Models.Settings;
    using global::Mimerex.WebApp.Resources;

    [RazorCompiledItemMetadata("Identifier", "/Views/Settings/LanguagesAndTimeZone.cshtml")]
    internal sealed class Views_Settings_LanguagesAndTimeZone : RazorPage<LanguagesAndDefaultTimeZoneModel>
    {
        private static readonly TagHelperAttribute __tagHelperAttribute_0 = new TagHelperAttribute("asp-action", "LanguagesAndTimeZone", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_1 = new TagHelperAttribute("asp-controller", "Settings", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_2 = new TagHelperAttribute("method", "POST", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_3 = new TagHelperAttribute("role", new global::Microsoft.AspNetCore.Html.HtmlString("form"), HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_4 = new TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("form"), HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_5 = new TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("form-layout__container settings-action"), HtmlAttributeValueStyle.DoubleQuotes);

        private TagHelperExecutionContext __tagHelperExecutionContext;
        private TagHelperRunner __tagHelperRunner = new TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private TagHelperScopeManager __backed__tagHelperScopeManager;
        private global::Mimerex.WebApp.TagHelpers.BackNavigation __Mimerex_WebApp_TagHelpers_BackNavigation;
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        private global::Mimerex.WebApp.TagHelpers.FormSection __Mimerex_WebApp_TagHelpers_FormSection;
        private global::Mimerex.WebApp.TagHelpers.Button __Mimerex_WebApp_TagHelpers_Button;

        private TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        [RazorInject]
        public IHtmlHelper<LanguagesAndDefaultTimeZoneModel> Html { get; private set; }

        public override async Task ExecuteAsync()
        {
            ViewBag.Title = string.Format("{0} - {1}", Localization.Settings, Localization.LanguageAndTime);
            Layout = "~/Views/Shared/_LayoutAdmin.cshtml";
            var twoColumnsClass = "col-sm-6 col-md-6 no-col-padding form-group two-column-editor";

            WriteLiteral("\r\n<div class=\"page__title\">\r\n    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-back-navigation", TagMode.SelfClosing, "7d9f0cb27a16827990633461cf4a94e49f204a758af16a700459065e8c02f2c37441", async () => { });
            __Mimerex_WebApp_TagHelpers_BackNavigation = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.BackNavigation>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_BackNavigation);
            BeginWriteTagHelperAttribute();
            WriteLiteral(Url.DefaultAction("Index", "Settings", new { }));
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Mimerex_WebApp_TagHelpers_BackNavigation.Href = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("href", __Mimerex_WebApp_TagHelpers_BackNavigation.Href, HtmlAttributeValueStyle.DoubleQuotes);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "title", 1, HtmlAttributeValueStyle.DoubleQuotes);
            AddHtmlAttributeValue("", 564, Localization.Settings, 564, 22, false);
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            await RenderTagHelperAsync();

            WriteLiteral("\r\n    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", TagMode.StartTagAndEndTag, "7d9f0cb27a16827990633461cf4a94e49f204a758af16a700459065e8c02f2c39525", async () =>
            {
                Write(Localization.LanguageAndTime);
            });
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, HtmlAttributeValueStyle.DoubleQuotes);
            await RenderTagHelperAsync();

            WriteLiteral("\r\n</div>\r\n\r\n<div style=\"display:none\">\r\n");
            using (Html.BeginForm("LanguagesAndTimeZoneWorkbook", "Settings", FormMethod.Post, new { id = "uploadFile", enctype = "multipart/form-data" }))
            {
                WriteLiteral("        <input id=\"file\" type=\"file\" accept=\".xml\" name=\"file\">\r\n        <input type=\"submit\" value=\"Upload Image\" />\r\n");
            }
            WriteLiteral("</div>\r\n\r\n");

            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", TagMode.StartTagAndEndTag, "7d9f0cb27a16827990633461cf4a94e49f204a758af16a700459065e8c02f2c311871", async () =>
            {
                WriteLiteral("\r\n    ");
                Write(Html.AntiForgeryToken());
                WriteLiteral("\r\n    ");
                Write(Html.ValidationSummaryBootstrap(true));
                WriteLiteral("\r\n\r\n    ");

                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-formsection", TagMode.StartTagAndEndTag, "7d9f0cb27a16827990633461cf4a94e49f204a758af16a700459065e8c02f2c312704", async () =>
                {
                    WriteLiteral("\r\n        <div class=\"col-md-12 no-col-padding form-col\">\r\n            <div class=\"form-group\">\r\n                <div class=\"label-next-to-element\">");
                    Write(Localization.LanguageOfMimerex);
                    WriteLiteral(":</div>\r\n                <div class=\"languageParent\">\r\n                    ");
                    Write(Model.DatabaseLanguage);
                    WriteLiteral("\r\n                </div>\r\n            </div>\r\n            <div class=\"form-group\">\r\n                <div class=\"label-next-to-element\">");
                    Write(Localization.OtherLanguagesInSelection);
                    WriteLiteral(":</div>\r\n                <div id=\"OtherLanguages\">\r\n");
                    for (int i = 0; i < Model.Languages.Count; i++)
                    {
                        WriteLiteral("                        <div class=\"languageParent\">\r\n                            ");
                        Write(Html.HiddenFor(m => Model.Languages[i].sLocale));
                        WriteLiteral("\r\n                            ");
                        Write(Html.HiddenFor(m => Model.Languages[i].iLocaleId));
                        WriteLiteral("\r\n                            ");
                        Write(Html.HiddenFor(m => Model.Languages[i].enabled));
                        WriteLiteral("\r\n                            <div class=\"suggestListItemData\">");
                        Write(Model.Languages[i].sLocale);
                        WriteLiteral("</div>\r\n                            <div id=\"");
                        Write(i);
                        WriteLiteral("\" class=\"remove-button-icon icon-ic_fluent_dismiss_20_regular\"></div>\r\n                            <div class=\"clearfix\"></div>\r\n                        </div>\r\n");
                    }
                    WriteLiteral("                </div>\r\n                <div class=\"languageAddPadding\" id=\"addLanguage\"><div class=\"languageAddIcon icon-ic_fluent_add_circle_20_regular\"></div>");
                    Write(Localization.AddLanguage);
                    WriteLiteral("</div>\r\n                ");
                    Write(Html.HiddenFor(m => m.ImportComplete));
                    WriteLiteral("\r\n            </div>\r\n            <div class=\"form-group\">\r\n                <div class=\"clearfix\"></div>\r\n            </div>\r\n\r\n            <div class=\"row admin-row form-group\">\r\n                ");
                    Write(Html.LabelFor(m => m.DefaultLanguageId, Localization.DefaultPreferredLanguage));
                    WriteLiteral("\r\n                ");
                    Write(Html.DropDownListFor(m => m.DefaultLanguageId, Model.AllEnabledLocales, new { id = "DefaultLanguageId", @class = "custom-select form-control", type = Model, EditorType = 1 }));
                    WriteLiteral("\r\n            </div>\r\n\r\n            <div class=\"form-group\">\r\n                ");
                    Write(Html.LabelFor(m => m.DefaultTimeZoneUid, Localization.SettingsDefaultTimeZone));
                    WriteLiteral("\r\n                ");
                    Write(Html.DropDownListFor(m => m.DefaultTimeZoneUid, Model.AllTimeZones, new { id = "DefaultTimeZoneUid", @class = "custom-select form-control", type = Model, EditorType = 1 }));
                    WriteLiteral("\r\n            </div>\r\n        </div>\r\n    ");
                });
                __Mimerex_WebApp_TagHelpers_FormSection = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.FormSection>();
                __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_FormSection);
                await RenderTagHelperAsync();

                WriteLiteral("\r\n\r\n");
                if (ActivationHelper.IsAutomaticContentTranslationActivated)
                {
                    WriteLiteral("        ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-formsection", TagMode.StartTagAndEndTag, "7d9f0cb27a16827990633461cf4a94e49f204a758af16a700459065e8c02f2c321449", async () =>
                    {
                        WriteLiteral("\r\n            <div class=\"col-md-12 no-col-padding form-col\">    \r\n                <div class=\"form-group\">");
                        Write(Html.ValidationMessage("TranslationSummary"));
                        WriteLiteral("</div>\r\n                <div class=\"form-group\">\r\n                    ");
                        Write(Html.EditorFor(m => m.AutomaticContentTranslationEnabled, "BoolField", new { TrueValueText = Localization.Enabled }));
                        WriteLiteral("\r\n                </div>\r\n                <div id=\"TranslationOptions\" class=\"form-group\" style=\"display:");
                        Write(Model.AutomaticContentTranslationEnabled ? "block" : "none");
                        WriteLiteral("\">\r\n                    <label>");
                        Write(Localization.AzureAITranslatorService);
                        WriteLiteral("</label>\r\n                    ");
                        Write(Html.HiddenFor(m => m.ContentTranslationSecretsFilledInConfig));
                        WriteLiteral("\r\n                    <div id=\"TranslationDefaultCustom\" class=\"form-group\" style=\"display:");
                        Write(Model.ContentTranslationSecretsFilledInConfig ? "block" : "none");
                        WriteLiteral("\">\r\n                        <div class=\"radio\">\r\n                            ");
                        Write(Html.RadioButtonFor(m => m.IsTranslationServiceCustom, false, new { id = "TranslationServiceDefault", onclick = "translationServiceOptionChanged();", @checked = !Model.IsTranslationServiceCustom }));
                        WriteLiteral("\r\n                            ");
                        Write(Html.LabelFor(m => m.IsTranslationServiceCustom, Localization.Default, new { @for = "TranslationServiceDefault", @class = "no-colon" }));
                        WriteLiteral("\r\n                        </div>\r\n                        <div class=\"radio\">\r\n                            ");
                        Write(Html.RadioButtonFor(m => m.IsTranslationServiceCustom, true, new { id = "TranslationServiceCustom", onclick = "translationServiceOptionChanged();" }));
                        WriteLiteral("\r\n                            ");
                        Write(Html.LabelFor(m => m.IsTranslationServiceCustom, Localization.Custom, new { @for = "TranslationServiceCustom", @class = "no-colon" }));
                        WriteLiteral("\r\n                        </div>\r\n                    </div>\r\n                    <div id=\"TranslationServiceSecrets\" class=\"form-group\" style=\"display:");
                        Write(!Model.IsTranslationServiceCustom && Model.ContentTranslationSecretsFilledInConfig ? "none" : "block");
                        WriteLiteral("\">\r\n                        <div class=\"");
                        Write(twoColumnsClass);
                        WriteLiteral("\">\r\n                            ");
                        Write(Html.LabelFor(m => m.ContentTranslationServiceKey, Localization.Key));
                        WriteLiteral("\r\n                            ");
                        Write(Html.PasswordFor(m => m.ContentTranslationServiceKey, new { @class = "form-control", EditorType = 1, value = Model.ContentTranslationServiceKey }));
                        WriteLiteral("\r\n                        </div>\r\n                        <div class=\"");
                        Write(twoColumnsClass);
                        WriteLiteral("\">\r\n                            ");
                        Write(Html.EditorFor(m => m.ContentTranslationServiceLocation, "StringField", new { prompt = Localization.Location_Region, TextBoxClass = "form-control", EditorType = 1 }));
                        WriteLiteral("\r\n\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        ");
                    });
                    __Mimerex_WebApp_TagHelpers_FormSection = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.FormSection>();
                    __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_FormSection);
                    BeginWriteTagHelperAttribute();
                    WriteLiteral(Localization.AutomaticContentTranslation);
                    __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                    __Mimerex_WebApp_TagHelpers_FormSection.Title = __tagHelperStringValueBuffer;
                    __tagHelperExecutionContext.AddTagHelperAttribute("title", __Mimerex_WebApp_TagHelpers_FormSection.Title, HtmlAttributeValueStyle.DoubleQuotes);
                    await RenderTagHelperAsync();
                    WriteLiteral("\r\n");
                }

                WriteLiteral("\r\n    <div class=\"form-layout__actions\">\r\n        ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-button", TagMode.StartTagAndEndTag, "7d9f0cb27a16827990633461cf4a94e49f204a758af16a700459065e8c02f2c331109", async () =>
                {
                    Write(Localization.Save);
                });
                __Mimerex_WebApp_TagHelpers_Button = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Button>();
                __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Button);
                __Mimerex_WebApp_TagHelpers_Button.Type = global::Mimerex.WebApp.TagHelpers.ButtonType.submit;
                __tagHelperExecutionContext.AddTagHelperAttribute("type", __Mimerex_WebApp_TagHelpers_Button.Type, HtmlAttributeValueStyle.DoubleQuotes);
                __Mimerex_WebApp_TagHelpers_Button.Appearance = global::Mimerex.WebApp.TagHelpers.ButtonAppearance.primary;
                __tagHelperExecutionContext.AddTagHelperAttribute("appearance", __Mimerex_WebApp_TagHelpers_Button.Appearance, HtmlAttributeValueStyle.DoubleQuotes);
                await RenderTagHelperAsync();
                WriteLiteral("\r\n    </div>\r\n");
            });
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Action = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Controller = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Method = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_4);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_5);
            await RenderTagHelperAsync();

            WriteLiteral("\r\n\r\n");
            DefineSection("scripts", async () =>
            {
                WriteLiteral("\r\n<script laguage=\"javascript\">\r\n    $(document).on('click', '.remove-button-icon', function () {\r\n        document.getElementById(\"Languages_\" + $(this).attr('id') + \"__enabled\").value = \"False\";\r\n        $(this).parent().hide();\r\n    });\r\n\r\n    function importLanguage() {\r\n        $('#file').click();\r\n    }\r\n\r\n    $(document).ready(function () {\r\n        var url = AppBase + \"Settings/ImportLanguagesLoadMessage/\";\r\n        if (");
                Write(Model.ImportComplete);
                WriteLiteral(" >= 0) {\r\n            if (");
                Write(Model.ImportComplete);
                WriteLiteral(" == 1) {\r\n                ShowModalWindow(url, {'success': true});\r\n            }  else if (");
                Write(Model.ImportComplete);
                WriteLiteral(" == 0) {\r\n                ShowModalWindow(url, {'success': false});\r\n            }\r\n        }\r\n    });\r\n\r\n    $('#file').change(function () {\r\n        $('#uploadFile').addClass('dont-show-loader');\r\n        $('#uploadFile').submit();\r\n        return true;\r\n    });\r\n\r\n    $('#uploadFile').submit(function () {\r\n        ShowModalLoader(Localization.LoadingTranslates);\r\n        return true;\r\n    });\r\n\r\n    $(document).on('click', '#addLanguage', function () {\r\n            ShowModalWindow('");
                Write(Url.DefaultAction("AddLanguage", "Settings"));
                WriteLiteral("', { rank: document.getElementById('OtherLanguages').childElementCount }, function () {\r\n        });\r\n    });\r\n\r\n    $('#AutomaticContentTranslationEnabled').change(function () {\r\n        $('#TranslationOptions').slideToggle(200);\r\n    });\r\n\r\n    function translationServiceOptionChanged() {\r\n        if (document.getElementById('TranslationServiceDefault').checked) {\r\n            $('#TranslationServiceSecrets').slideUp(200);\r\n        }\r\n        else {\r\n            $('#TranslationServiceSecrets').slideDown(200);\r\n        }\r\n    }\r\n\r\n</script>\r\n");
            });
        }

        private async Task RenderTagHelperAsync()
        {
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
        }
    }
}
