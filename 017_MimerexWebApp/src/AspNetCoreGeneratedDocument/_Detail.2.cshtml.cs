/*
 * Renders the detail panel for one received-message rule. The panel has a header with the rule
 * name and, for a stored rule, a body that shows its conditions and actions. The edit URL is built
 * once at the start and reused for the edit link's href and its onclick popup call. The body
 * appears only when the model id is positive. Inside it, each of the four text conditions appears
 * only if it is non-empty, and each of the four action flags adds its own line when true. The page
 * writes markup in the fixed order of the view, so moving a block moves it on the page.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_ReceivedMessageRule__Detail), @"mvc.1.0.view", @"/Views/ReceivedMessageRule/_Detail.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
    #line 1 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Resources;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 1 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
    using Mimerex.WebApp.Infrastructure;

    #line default
    #line hidden
    #nullable disable
    // The checksums and identifier tie this class to /Views/ReceivedMessageRule/_Detail.cshtml and
    // to the shared imports file that also feeds its using directives.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"8f8fc6ef1b9296d914ba024b65961c86d482c1119597eaf414ea9195e179b378", @"/Views/ReceivedMessageRule/_Detail.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/ReceivedMessageRule/_Detail.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_ReceivedMessageRule__Detail : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.ReceivedMessageRules.ReceivedMessageRuleDetailsModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 3 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
 // Built once with the rule id as route value ruleId, then written twice: as the link target and
 // inside the popup call. Both therefore always point to the same edit page.
 var editUrl = Url.DefaultAction("Edit", "ReceivedMessageRule", new {ruleId = Model.id});

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
<div class=""detail-header"">
    <div class=""detail-header-info-no-icon"">
        <div class=""detail-header-info-large mimerex-text-title-detail"">");
#nullable restore
#line 10 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                                                                 // The rule name is written in the header for every
                                                                 // model, even one whose id is not positive, so a new
                                                                 // or empty rule still gets a header.
                                                                 Write(Model.RuleName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n    </div>\r\n</div>\r\n");
#nullable restore
#line 13 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
 // Only a rule with a positive id gets the body. With id 0 or a negative id, the output ends after
 // the header, and there is no edit link or condition and action list.
 if (Model.id > 0)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("<div class=\"detail-body\">\r\n    <div class=\"detail-section\">\r\n        <div class=\"detail-section-edit\" id=\"editGeneral\">\r\n            <a tabindex=\"1\"");
            // Starts the href attribute with one value part. The numeric arguments are source
            // positions and lengths of the attribute text, and the last one is the number of parts
            // that follow before EndWriteAttribute.
            BeginWriteAttribute("href", " href=\"", 679, "\"", 701, 1);
#nullable restore
#line 18 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
// The false flag marks the URL as a non-literal value, so it is HTML-encoded when written into the
// attribute.
WriteAttributeValue("", 686, editUrl, 686, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Five parts join into one onclick value. Each part's prefix adds a space before it,
            // giving "return openPopup(event, '" followed by the URL and "');". Returning the
            // popup call's result lets the script decide whether the plain href navigation still
            // happens.
            BeginWriteAttribute("onclick", " onclick=\"", 702, "\"", 755, 5);
            WriteAttributeValue("", 712, "return", 712, 6, true);
            WriteAttributeValue(" ", 718, "openPopup(event,", 719, 17, true);
            WriteAttributeValue(" ", 735, "\'", 736, 2, true);
#nullable restore
#line 18 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
WriteAttributeValue("", 737, editUrl, 737, 15, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 752, "\');", 752, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <div");
            // The three parts join into "detail-section-edit__icon
            // icon-ic_fluent_edit_20_regular". The last part has no space prefix, so it is glued
            // onto the partial class name before it to form one icon class.
            BeginWriteAttribute("class", " class=\"", 779, "\"", 847, 3);
            WriteAttributeValue("", 787, "detail-section-edit__icon", 787, 25, true);
            WriteAttributeValue(" ", 812, "icon-ic_fluent_", 813, 16, true);
#nullable restore
#line 19 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
WriteAttributeValue("", 828, "edit_20_regular", 828, 19, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 848, "\"", 874, 1);
#nullable restore
#line 19 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
// The tooltip comes from the localized Edit text and is encoded like the other non-literal
// attribute values.
WriteAttributeValue("", 856, Localization.Edit, 856, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n            </a>\r\n        </div>\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 22 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                                                            Write(Localization.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">");
#nullable restore
#line 23 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                                    // The rule name appears a second time here as the value of the
                                    // Name field in the body.
                                    Write(Model.RuleName);

#line default
#line hidden
#nullable disable
            WriteLiteral("<br /></div>\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 24 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                                                            // The Conditions label is written even when all four
                                                            // conditions below are empty, which leaves its body
                                                            // div with no entries.
                                                            Write(Localization.Conditions);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">\r\n");
#nullable restore
#line 26 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
 // string.IsNullOrEmpty skips both null and "" values, so a rule with only a sender condition
 // shows just the sender block. Whitespace-only text still counts as present and is shown.
 if (!string.IsNullOrEmpty(Model.SubjectCondition))
{

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"detail-section-info-margin\">\r\n                    <div class=\"detail-section-info-title\">");
#nullable restore
#line 28 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                                                      Write(Localization.SubjectConditionContains);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                    <div>");
#nullable restore
#line 29 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                    Write(Model.SubjectCondition);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                </div>\r\n");
#nullable restore
#line 31 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
}
 // The body condition follows the same rule as the subject: it is shown under its localized label
 // only when it is non-empty.
 if (!string.IsNullOrEmpty(Model.BodyCondition))
{

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"detail-section-info-margin\">\r\n                    <div class=\"detail-section-info-title\">");
#nullable restore
#line 33 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                                                      Write(Localization.BodyConditionContains);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                    <div>");
#nullable restore
#line 34 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                    Write(Model.BodyCondition);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                </div>\r\n");
#nullable restore
#line 36 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
}
 // The sender condition block is added only for a non-empty value and keeps the same markup as the
 // other conditions.
 if (!string.IsNullOrEmpty(Model.SenderCondition))
{

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"detail-section-info-margin\">\r\n                    <div class=\"detail-section-info-title\">");
#nullable restore
#line 38 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                                                      Write(Localization.SenderConditionContains);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                    <div>");
#nullable restore
#line 39 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                    Write(Model.SenderCondition);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                </div>\r\n");
#nullable restore
#line 41 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
}
 // The receiver condition is the last of the four checks, so it always appears after any other
 // conditions that are present.
 if (!string.IsNullOrEmpty(Model.ReceiverCondition))
{

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"detail-section-info-margin\">\r\n                    <div class=\"detail-section-info-title\">");
#nullable restore
#line 43 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                                                      Write(Localization.ReceiverConditionContains);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                    <div>");
#nullable restore
#line 44 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                    Write(Model.ReceiverCondition);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                </div>\r\n");
#nullable restore
#line 46 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 48 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                                                            Write(Localization.Action);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">\r\n");
#nullable restore
#line 50 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
 // The action flags are checked on their own rather than as alternatives. A rule with both
 // SendMessage and ResolveRequest set shows two lines, in the order the checks appear here.
 if (Model.SendMessage)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div>");
#nullable restore
#line 52 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                Write(Localization.SendMessageToReceiver);

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
#nullable restore
#line 52 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                                                   // The recipient is written after the localized label
                                                   // with one space between them. An empty MailTo still
                                                   // leaves the label line in place.
                                                   Write(Model.MailTo);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 53 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
}
 // Moving to a section shows the label followed by the model's sHdSectionShort value, with a space
 // between them.
 if (Model.MoveRequestToService)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div>");
#nullable restore
#line 55 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                Write(Localization.CreateInSection);

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
#nullable restore
#line 55 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                                                  Write(Model.sHdSectionShort);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 56 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
}
 // Resolving shows only a localized line, because this action carries no value in the model.
 if (Model.ResolveRequest)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div>");
#nullable restore
#line 58 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                Write(Localization.ResolveTicket);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 59 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
}
 // The remove action is the last flag checked, so its line, when present, always closes the action
 // list.
 if (Model.DeleteRequest)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div>");
#nullable restore
#line 61 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
                Write(Localization.RemoveTicket);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 62 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
}

#line default
#line hidden
#nullable disable
            // Closes the action body, the section and the detail body that were opened inside the
            // positive-id branch; it runs only in that branch.
            WriteLiteral("        </div>\r\n    </div>\r\n</div>\r\n");
#nullable restore
#line 65 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\ReceivedMessageRule\_Detail.cshtml"
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// The injected helpers start at default and are set by the view activator before
        /// ExecuteAsync runs. Url is the one this panel uses, to build the edit link.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.ReceivedMessageRules.ReceivedMessageRuleDetailsModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
