#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Knowledge_Index), @"mvc.1.0.view", @"/Views/Knowledge/Index.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using BundlerMinifier.TagHelpers;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using System.Linq;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Resources;
    #line hidden
    #nullable restore
    using global::Microsoft.AspNetCore.Html;
    using global::Microsoft.AspNetCore.Mvc.Razor;
    
    #nullable disable
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"83e52f3f34fa7a355b1a6caa3eb14755245c1f621015c4d114bbd4f172d2aca4", @"/Views/Knowledge/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Knowledge/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Knowledge_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Knowledge>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "wwwroot/bundles/jqueryval.min.js", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "wwwroot/bundles/knowledgebase.min.js", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0649
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning restore 0649
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Knowledge> Html { get; private set; }
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            ViewBag.Title = Model.sArticle;
            bool isPopup = Model.isPopup;
            var displayedDate = Model.dArticleModified.HasValue ? PersonPrincipal.CurrentPerson.ConvertUtcDateToCultureInfoDate(Model.dArticleModified.Value.Date, ViewBag.ci) : PersonPrincipal.CurrentPerson.ConvertUtcDateToCultureInfoDate(Model.dArticleCreated.Value.Date, ViewBag.ci);
            var thisKnowledgeUrl = Url.DefaultAction("Index", "Knowledge", new { id = Model.iArticleId, translate = false });

            bool canEdit = PersonPrincipal.CurrentPerson.CanManageKnowledges();

            WriteLiteral("\r\n");
            #nullable restore
#nullable restore
#line 9 "/Views/Knowledge/Index.cshtml"
    
    if (isPopup)
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line (14,5)-(20,14) 7 "/Views/Knowledge/Index.cshtml"
WriteLiteral(@"        <div id=""articleFeatures"" class=""ticket-menu small-actions"">

");
#line default
#line hidden
#nullable disable
#nullable restore
#line (16,17)-(18,17) 7 "/Views/Knowledge/Index.cshtml"
    if (!Model.IsExternal)
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line (17,17)-(17,71) 7 "/Views/Knowledge/Index.cshtml"
WriteLiteral("                <a class=\"popupfeat\" href=\"#\"></a>\r\n");

#line default
#line hidden
#nullable disable
#nullable restore
#line (18,17)-(20,17) 7 "/Views/Knowledge/Index.cshtml"
    }

#line default
#line hidden
#nullable disable
WriteLiteral("            <a class=\"closefeat\" href=\"#\"></a>\r\n            <div class=\"clearfix\"></div>\r\n        </div>\r\n");
#nullable restore
#line (24,5)-(25,5) 7 "/Views/Knowledge/Index.cshtml"
    } 

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n<mimerex-card size=\"small\"");
            BeginWriteAttribute("appearance", " appearance=\"", 1138, "\"", 1183, 1);
#nullable restore
#line (27,28)-(27,69) 7 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 1151, isPopup ? "subtle" : "filled", 1151, 32, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line (29,9)-(29,85) 7 "/Views/Knowledge/Index.cshtml"
if(Mimerex.WebApp.Infrastructure.ActivationHelper.IsAutomaticContentTranslationActivated){

#line default
#line hidden
#nullable disable
#nullable restore
#line (28,9)-(28,42) 7 "/Views/Knowledge/Index.cshtml"
Write(Html.ValidationMessage("TranslationError"));

#line default
#line hidden
#nullable disable
if (Model.IsAutomaticallyTranslated) {
#nullable restore
#line (30,13)-(31,13) 7 "/Views/Knowledge/Index.cshtml"
Write(Html.HiddenFor(m => m.IsAutomaticallyTranslated));

#line default
#line hidden
#nullable disable
WriteLiteral("            <fluent-message-bar intent=\"info\" class=\"margin-top-20\">\r\n                <div slot=\"icon\" class=\"fluent-message-bar__icon--info\">\r\n                    <div");
            BeginWriteAttribute("class", " class=\"", 1603, "\"", 1650, 2);
            WriteAttributeValue("", 1611, "icon-ic_fluent_", 1611, 15, true);
#nullable restore
#line (33,35)-(33,59) 5 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 1626, "translate_20_regular", 1626, 24, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                </div>\r\n                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "83e52f3f34fa7a355b1a6caa3eb14755245c1f621015c4d114bbd4f172d2aca49497", async() => {
                WriteLiteral("\r\n                    ");
#nullable restore
#line (35,21)-(35,41) 5 "/Views/Knowledge/Index.cshtml"
Write(Localization.Info);

#line default
#line hidden
#nullable disable
                WriteLiteral(": ");
#nullable restore
#line (35,43)-(35,80) 5 "/Views/Knowledge/Index.cshtml"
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
            WriteLiteral("\r\n                <fluent-button size=\"small\"");
            BeginWriteAttribute("onclick", " onclick=\"", 1889, "\"", 1937, 3);
            WriteAttributeValue("", 1899, "showOriginalArticle(", 1899, 20, true);
#nullable restore
#line (38,61)-(38,86) 5 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 1919, Model.iArticleId, 1919, 17, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1936, ")", 1936, 1, true);
            EndWriteAttribute();
            WriteLiteral(" slot=\"actions\">");
#nullable restore
#line (38,104)-(38,134) 5 "/Views/Knowledge/Index.cshtml"
Write(Localization.ShowOriginal);

#line default
#line hidden
#nullable disable
            WriteLiteral("</fluent-button>\r\n            </fluent-message-bar>\r\n");
}
#nullable restore
#line (40,9)-(41,9) 5 "/Views/Knowledge/Index.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    <div id=\"articleContent\" class=\"biggerBottomMargin\">\r\n        <div id=\"articleHeader\">\r\n            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "83e52f3f34fa7a355b1a6caa3eb14755245c1f621015c4d114bbd4f172d2aca412809", async() => {
#nullable restore
#line (45,14)-(45,24) 38 "/Views/Knowledge/Index.cshtml"
Write(Model.sArticle);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.heading;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        </div>\r\n\r\n");
#nullable restore
#line (48,13)-(64,13) 7 "/Views/Knowledge/Index.cshtml"
if (canEdit && !Model.IsExternal)
{


#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"knowledge__rating__result marginTop\">\r\n                <div class=\"knowledge__rating__result__item\"");
            BeginWriteAttribute("title", " title=\"", 2412, "\"", 2763, 1);
#nullable restore
#line (51,152)-(51,358) 5 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 2420, Localization.FeedbackScorePercent + ": " + string.Format(Localization.PercentageOfPositiveFeedbackRelativeToTotal, $"(+{Model.FeedbackPositiveCount.ToLocalizedString(0, PersonPrincipal.CurrentPerson.iPersonLocaleId)}, -{Model.FeedbackNegativeCount.ToLocalizedString(0, PersonPrincipal.CurrentPerson.iPersonLocaleId)})"), 2420, 343, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><div");
            BeginWriteAttribute("class", " class=\"", 2769, "\"", 2870, 4);
            WriteAttributeValue("", 2777, "knowledge__rating__result__item__icon", 2777, 37, true);
            WriteAttributeValue(" ", 2814, "fabric-icon__black", 2815, 19, true);
            WriteAttributeValue(" ", 2833, "icon-ic_fluent_", 2834, 16, true);
#nullable restore
#line (51,283)-(51,322) 5 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 2849, "thumb_like_dislike_20_regular", 2849, 21, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div><div class=\"knowledge__rating__result__item__text knowledge__rating__result__score\">");
#nullable restore
#line (51,392)-(51,523) 5 "/Views/Knowledge/Index.cshtml"
Write(Model.FeedbackScore.HasValue ? Model.FeedbackScore.Value.ToString() + "%" : "-");

#line default
#line hidden
#nullable disable
            WriteLiteral("</div></div>\r\n                <div class=\"knowledge__rating__result__item\"");
            BeginWriteAttribute("title", " title=\"", 3106, "\"", 3141, 1);
#nullable restore
#line (52,156)-(52,183) 5 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 3114, Localization.FeedbackCount, 3114, 27, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><div class=\"knowledge__rating__result__item__icon fabric-icon__black icon-ic_fluent_people_star_20_regular\"></div><div class=\"knowledge__rating__result__item__text knowledge__rating__result__feedback-count\">");
#nullable restore
#line (52,321)-(52,477) 5 "/Views/Knowledge/Index.cshtml"
Write((Model.FeedbackPositiveCount + Model.FeedbackNegativeCount).ToLocalizedString(0, PersonPrincipal.CurrentPerson.iPersonLocaleId));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div></div>\r\n                <div class=\"knowledge__rating__result__item\"");
            BeginWriteAttribute("title", " title=\"", 3565, "\"", 3596, 1);
#nullable restore
#line (53,156)-(53,180) 5 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 3573, Localization.ViewCount, 3573, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><div class=\"knowledge__rating__result__item__icon fabric-icon__black icon-ic_fluent_eye_20_regular\"></div><div class=\"knowledge__rating__result__item__text knowledge__rating__result__view-count\">");
#nullable restore
#line (53,314)-(53,450) 5 "/Views/Knowledge/Index.cshtml"
Write(Model.ViewCount.ToLocalizedString(0, PersonPrincipal.CurrentPerson.iPersonLocaleId));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</div></div>
            </div>
            <fluent-divider class=""horizontal-divider""></fluent-divider>
");
#nullable restore
#line (57,13)-(58,13) 7 "/Views/Knowledge/Index.cshtml"
} 

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        <div class=\"clearfix\"></div>\r\n        <div class=\"col-xs-12 no-col-padding\">\r\n");
            WriteLiteral(Mimerex.Global.StringLib.HtmlEncode2(Model.mArticleAnnotation, true));
            WriteLiteral("        </div>\r\n");
#nullable restore
#line (63,13)-(63,64) 7 "/Views/Knowledge/Index.cshtml"
string cssClass = "col-xs-12 no-col-padding"; 

#line default
#line hidden
#nullable disable
#nullable restore
#line (64,13)-(68,13) 7 "/Views/Knowledge/Index.cshtml"
if (Model.mArticleAnnotation != null) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <br />\r\n");
#nullable restore
#line (66,17)-(66,48) 7 "/Views/Knowledge/Index.cshtml"
cssClass += " marginTop"; 

#line default
#line hidden
#nullable disable
#nullable restore
#line (67,13)-(67,14) 7 "/Views/Knowledge/Index.cshtml"
} 

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div");
            BeginWriteAttribute("class", " class=\"", 4460, "\"", 4501, 2);
#nullable restore
#line (68,25)-(68,34) 5 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 4468, cssClass, 4468, 9, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 4477, "articleContentAlignment", 4478, 24, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line (69,13)-(71,13) 7 "/Views/Knowledge/Index.cshtml"
if (Model.HtmlArticle == null)
{

#line default
#line hidden
#nullable disable
#nullable restore
#line (70,17)-(70,64) 7 "/Views/Knowledge/Index.cshtml"
WriteLiteral(Mimerex.Global.StringLib.HtmlEncode2(Model.mArticle, true));

#line default
#line hidden
#nullable disable
#nullable restore
#line (71,13)-(75,13) 7 "/Views/Knowledge/Index.cshtml"
} else
{
   

#line default
#line hidden
#nullable disable
#nullable restore
#line (73,17)-(73,32) 7 "/Views/Knowledge/Index.cshtml"
WriteLiteral(Model.HtmlArticle);

#line default
#line hidden
#nullable disable
#nullable restore
#line (74,13)-(75,13) 7 "/Views/Knowledge/Index.cshtml"
} 

#line default
#line hidden
#nullable disable
            WriteLiteral("                <br />\r\n            </div>\r\n");
#nullable restore
#line (78,13)-(84,13) 7 "/Views/Knowledge/Index.cshtml"
if (Model.KnowledgeAttachments != null && Model.KnowledgeAttachments.Count() > 0)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"small paddingTopSmall\">\r\n                <span>");
#nullable restore
#line (80,22)-(80,45) 7 "/Views/Knowledge/Index.cshtml"
Write(Localization.Attachments);

#line default
#line hidden
#nullable disable
            WriteLiteral(":</span>\r\n                <br />\r\n");
#nullable restore
#line (82,17)-(83,17) 7 "/Views/Knowledge/Index.cshtml"
    foreach (var doc in Model.KnowledgeAttachments)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div");
            BeginWriteAttribute("class", " class=\"", 5185, "\"", 5249, 3);
            WriteAttributeValue("", 5193, "attachment-icon", 5193, 15, true);
            WriteAttributeValue(" ", 5208, "icon-ic_fluent_", 5209, 16, true);
#nullable restore
#line (84,39)-(84,64) 5 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 5224, "attach_20_regular", 5224, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line (85,21)-(85,58) 7 "/Views/Knowledge/Index.cshtml"
Write(Html.DisplayFor(m => doc, "DocumentLink", new { delimiter = " " }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (86,17)-(87,17) 7 "/Views/Knowledge/Index.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n");
#nullable restore
#line (88,13)-(152,13) 7 "/Views/Knowledge/Index.cshtml"
} 

#line default
#line hidden
#nullable disable
#nullable restore
#line (90,13)-(101,13) 7 "/Views/Knowledge/Index.cshtml"
    if (Model.IsExternal)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"command-link-list\" style=\"width: 100%\">\r\n                <a");
            BeginWriteAttribute("href", " href=\"", 5543, "\"", 5560, 1);
#nullable restore
#line (92,39)-(92,50) 7 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 5550, Model.Url, 5550, 10, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">\r\n                    <div class=\"command-link-list__command\">\r\n                        <div class=\"command-link-list__command-icon\"><span");
            BeginWriteAttribute("class", " class=\"", 5716, "\"", 5766, 2);
            WriteAttributeValue("", 5724, "icon-ic_fluent_", 5724, 15, true);
#nullable restore
#line (94,73)-(94,97) 7 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 5739, "open_20_regular", 5739, 27, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span></div>\r\n                        <div>");
#nullable restore
#line (95,30)-(95,59) 7 "/Views/Knowledge/Index.cshtml"
Write(Localization.ShowKnowledge);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                    </div>\r\n                </a>\r\n                <a");
            BeginWriteAttribute("href", " href=\"", 5915, "\"", 5932, 1);
#nullable restore
#line (98,39)-(98,50) 7 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 5922, Model.Url, 5922, 10, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", " onclick=\"", 5933, "\"", 6051, 10);
            WriteAttributeValue("", 5943, "copyToClipboardWithIconChange($(this).find(\'span\'),", 5943, 51, true);
            WriteAttributeValue(" ", 5994, "\'", 5995, 2, true);
#nullable restore
#line (98,99)-(98,128) 7 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 5996, "link_20_regular", 5996, 19, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 6015, "\',", 6015, 2, true);
            WriteAttributeValue(" ", 6017, "\'", 6018, 2, true);
#nullable restore
#line (98,133)-(98,144) 7 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 6019, Model.Url, 6019, 10, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 6029, "\',", 6029, 2, true);
            WriteAttributeValue(" ", 6031, "true);", 6032, 7, true);
            WriteAttributeValue(" ", 6038, "return", 6039, 7, true);
            WriteAttributeValue(" ", 6045, "false", 6046, 6, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div class=\"command-link-list__command\">\r\n                        <div class=\"command-link-list__command-icon\"><span");
            BeginWriteAttribute("class", " class=\"", 6191, "\"", 6233, 2);
            WriteAttributeValue("", 6199, "icon-ic_fluent_", 6199, 15, true);
#nullable restore
#line (100,73)-(100,102) 7 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 6214, "link_20_regular", 6214, 19, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span></div>\r\n                        <div>");
#nullable restore
#line (101,30)-(101,59) 7 "/Views/Knowledge/Index.cshtml"
Write(Localization.CopyLink);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                    </div>\r\n                </a>\r\n            </div>\r\n");
#nullable restore
#line (104,13)-(105,13) 7 "/Views/Knowledge/Index.cshtml"
    } 

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"small padding-top-20\">\r\n            <span>");
#nullable restore
#line (107,19)-(107,46) 7 "/Views/Knowledge/Index.cshtml"
Write(Localization.LastEdit);

#line default
#line hidden
#nullable disable
            WriteLiteral(": ");
#nullable restore
#line (107,56)-(107,70) 7 "/Views/Knowledge/Index.cshtml"
Write(displayedDate);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n        </div>\r\n\r\n");
#nullable restore
#line (109,13)-(115,13) 7 "/Views/Knowledge/Index.cshtml"
if (!Model.InsertIntoActModal && !Model.IsExternal)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("            <hr />\r\n            <div class=\"knowledge__rating__wrapper\">\r\n                <div class=\"knowledge__rating__text\">");
#nullable restore
#line (112,56)-(112,85) 7 "/Views/Knowledge/Index.cshtml"
Write(Localization.WasThisHelpful);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line (113,17)-(113,71) 7 "/Views/Knowledge/Index.cshtml"
RatingButton(true, Model.Rating.HasValue && Model.Rating.Value);

#line default
#line hidden
#nullable disable
#nullable restore
#line (114,17)-(114,72) 7 "/Views/Knowledge/Index.cshtml"
RatingButton(false, Model.Rating.HasValue && !Model.Rating.Value);

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n");
#nullable restore
#line (115,13)-(115,14) 7 "/Views/Knowledge/Index.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n</mimerex-card>\r\n\r\n");
            WriteLiteral("\r\n");
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("bundle", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "83e52f3f34fa7a355b1a6caa3eb14755245c1f621015c4d114bbd4f172d2aca429442", async() => {
                }
                );
                __BundlerMinifier_TagHelpers_BundleTagHelper = CreateTagHelper<global::BundlerMinifier.TagHelpers.BundleTagHelper>();
                __tagHelperExecutionContext.Add(__BundlerMinifier_TagHelpers_BundleTagHelper);
                __BundlerMinifier_TagHelpers_BundleTagHelper.BundleName = (string)__tagHelperAttribute_0.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n    ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("bundle", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "83e52f3f34fa7a355b1a6caa3eb14755245c1f621015c4d114bbd4f172d2aca430612", async() => {
                }
                );
                __BundlerMinifier_TagHelpers_BundleTagHelper = CreateTagHelper<global::BundlerMinifier.TagHelpers.BundleTagHelper>();
                __tagHelperExecutionContext.Add(__BundlerMinifier_TagHelpers_BundleTagHelper);
                __BundlerMinifier_TagHelpers_BundleTagHelper.BundleName = (string)__tagHelperAttribute_1.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n\r\n    ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "83e52f3f34fa7a355b1a6caa3eb14755245c1f621015c4d114bbd4f172d2aca431786", async() => {
                    WriteLiteral("\r\n        $(document).ready(function () {\r\n            sendFeedback();\r\n        });\r\n    ");
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_2.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n");
            }
            );
            WriteLiteral("\r\n");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "83e52f3f34fa7a355b1a6caa3eb14755245c1f621015c4d114bbd4f172d2aca433186", async() => {
                WriteLiteral("\r\n\r\n    var isDetail = false;\r\n    var detailElement = document.querySelector(\".layout_body_detail\");\r\n\r\n    if (detailElement && detailElement.offsetParent !== null) {\r\n        isDetail = true;\r\n    }\r\n\r\n    function rateKnowledge(element, rating) {\r\n        $(\'.knowledge__rating__wrapper\').find(\'button\').removeClass(\'btn-primary\').addClass(\'btn-default\');\r\n        let $activeRatingIcon = $(\'.knowledge__rating__wrapper .knowledge__rating__button__icon[class*=\"_filled\"]\');\r\n        replaceIconStyle($activeRatingIcon, \'_filled\', \'_regular\');\r\n\r\n        $(element).removeClass(\'btn-default\').addClass(\'btn-primary\');\r\n\r\n        const $icon = $(element).find(\'.knowledge__rating__button__icon\');\r\n        replaceIconStyle($icon, \'_regular\', \'_filled\');\r\n\r\n        sendFeedback(rating);\r\n    }\r\n\r\n    function replaceIconStyle ($element, originalStyle, newStyle){\r\n        if ($element.length) {\r\n            const updatedClass = $element.attr(\'class\').replace(originalStyle, newStyle);\r\n            $element.attr(\'class\',");
                WriteLiteral(" updatedClass);\r\n        }\r\n    }\r\n\r\n    function sendFeedback (rating){\r\n        const isExternal = ");
#nullable restore
#line (179,28)-(179,69) 60 "/Views/Knowledge/Index.cshtml"
Write(Model.IsExternal.ToString().ToLower());

#line default
#line hidden
#nullable disable
                WriteLiteral(";\r\n\r\n        if (!isExternal) {\r\n            $.post(\'");
#nullable restore
#line (182,22)-(182,66) 60 "/Views/Knowledge/Index.cshtml"
Write(Url.DefaultAction("Feedback", "Knowledge"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\', { id: \'");
#nullable restore
#line (182,87)-(182,108) 60 "/Views/Knowledge/Index.cshtml"
Write(Model.iArticleId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\', rating: rating });\r\n        }\r\n    }\r\n\r\n    function restore(knowledgeId) {\r\n        $.post(\'");
#nullable restore
#line (186,18)-(186,61) 60 "/Views/Knowledge/Index.cshtml"
Write(Url.DefaultAction("Restore", "Knowledge"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\', { id: knowledgeId, random: Math.random },\r\n            function () {\r\n                if (isDetail) {\r\n                    $(\".layout_body_detail\").detail(\'reload\', null);\r\n                } else {\r\n                    window.location.href = \'");
#nullable restore
#line (190,45)-(190,93) 60 "/Views/Knowledge/Index.cshtml"
Write(Url.DefaultAction("Index", "KnowledgeBase"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\';\r\n                    var shimmerOptions = {\r\n                        win: null,\r\n                        url: null,\r\n                        isPopup: false\r\n                    }\r\n                    loadingShimmer($(\'.layout_body_content\'), shimmerOptions);\r\n                }\r\n            });\r\n    }\r\n\r\n    function removeKnowledge(knowledgeId) {\r\n        ShowModalDialog([\r\n                    DialogButtonFactory.Destructive(),\r\n                    DialogButtonFactory.CancelDestructive()\r\n                ], Localization.DeleteKnowledge, Localization[\'Warning\'], function (result) {\r\n            if (result === DialogButtons.Destructive) {\r\n                $.post(\'");
#nullable restore
#line (204,22)-(204,64) 60 "/Views/Knowledge/Index.cshtml"
Write(Url.DefaultAction("Remove", "Knowledge"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\', { id: knowledgeId },\r\n                    function () {\r\n                        if (isDetail) {\r\n                            $(\".layout_body_detail\").detail(\'reload\', null);\r\n                        } else {\r\n                            window.location.href = \'");
#nullable restore
#line (208,53)-(208,101) 60 "/Views/Knowledge/Index.cshtml"
Write(Url.DefaultAction("Index", "KnowledgeBase"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\';\r\n                            var shimmerOptions = {\r\n                                win: null,\r\n                                url: null,\r\n                                isPopup: false\r\n                            }\r\n                            loadingShimmer($(\'.layout_body_content\'), shimmerOptions);\r\n                        }\r\n                    });\r\n            }\r\n        });\r\n    }\r\n\r\n    function showOriginalArticle(id) {\r\n        if (isDetail) {\r\n            var detailOptions = getKnowledgeDetailOptions(id, false);\r\n            $(\".layout_body_detail\").detail(\'show\', detailOptions);\r\n        } else {\r\n            window.location.href = \'");
#nullable restore
#line (226,37)-(226,58) 56 "/Views/Knowledge/Index.cshtml"
Write(thisKnowledgeUrl);

#line default
#line hidden
#nullable disable
                WriteLiteral("\';\r\n        }\r\n    }\r\n\r\n    function translateContent(id) {\r\n        if (isDetail) {\r\n            var detailOptions = getKnowledgeDetailOptions(id, true);\r\n            $(\".layout_body_detail\").detail(\'show\', detailOptions);\r\n        } else {\r\n            window.location.href = \'");
#nullable restore
#line (233,37)-(233,107) 58 "/Views/Knowledge/Index.cshtml"
Write(Url.DefaultAction("Translate", "Knowledge", new { id = Model.iArticleId }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\';\r\n            var shimmerOptions = {\r\n                win: null,\r\n                url: null,\r\n                isPopup: false\r\n            }\r\n            loadingShimmer($(\'.layout_body_content\'), shimmerOptions);\r\n        }\r\n    };\r\n");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #nullable restore
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager {
            get {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager;
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        private global::BundlerMinifier.TagHelpers.BundleTagHelper __BundlerMinifier_TagHelpers_BundleTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        public void RatingButton(bool positive, bool selected)
        {
#nullable restore
#line 117 "/Views/Knowledge/Index.cshtml"
    

    string icon = positive ? "thumb_like" : "thumb_dislike";

    string btnStyle = selected ? "btn-primary" : "btn-default";
    string iconFilled = selected ? "filled" : "regular";

    string positiveString = positive ? Localization.Yes : Localization.No;

#line default
#line hidden
#nullable disable
            WriteLiteral("        <button tabindex=\"1\"");
            BeginWriteAttribute("class", " class=\"", 7427, "\"", 7487, 3);
            WriteAttributeValue("", 7435, "btn", 7435, 3, true);
#nullable restore
#line (124,19)-(124,30) 8 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue(" ", 7438, btnStyle, 7439, 22, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 7461, "knowledge__rating__button", 7462, 26, true);
            EndWriteAttribute();
            BeginWriteAttribute("onclick", " onclick=\"", 7488, "\"", 7552, 3);
            WriteAttributeValue("", 7498, "rateKnowledge(this,", 7498, 19, true);
#nullable restore
#line (124,81)-(124,101) 8 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue(" ", 7517, positive.ToString().ToLower(), 7518, 32, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7550, ");", 7550, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 7572, "\"", 7658, 5);
            WriteAttributeValue("", 7580, "knowledge__rating__button__icon", 7580, 31, true);
            WriteAttributeValue(" ", 7611, "icon-ic_fluent_", 7612, 16, true);
#nullable restore
#line (125,57)-(125,62) 8 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 7627, icon, 7627, 7, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7634, "_20_", 7634, 4, true);
#nullable restore
#line (125,66)-(125,77) 8 "/Views/Knowledge/Index.cshtml"
WriteAttributeValue("", 7638, iconFilled, 7638, 20, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n            ");
#nullable restore
#line (126,13)-(126,30) 8 "/Views/Knowledge/Index.cshtml"
       Write(positiveString);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </button>\r\n");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
