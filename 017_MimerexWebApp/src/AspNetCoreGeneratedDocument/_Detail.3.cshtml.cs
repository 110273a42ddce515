/*
 * Renders the HTML detail panel for one SLA from a SlaDetailsModel. It shows a title header, then
 * a general section with the name, optional description, opening hours, reaction and deadline
 * hours and the services list, then a section listing the warning rules. ExecuteAsync writes the
 * markup top to bottom. It mixes raw literal markup with model values passed through Write, which
 * HTML-encodes them. Each section starts with an edit anchor that is opened inline and finished by
 * WriteEditLink, using URLs computed once from the SLA id. Optional fields appear only when they
 * have a value, and long lists stop at five entries plus an ellipsis entry.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Sla__Detail), @"mvc.1.0.view", @"/Views/Sla/_Detail.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System.Linq;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models.Slas;
    using Mimerex.WebApp.Resources;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    /// <summary>
    /// Typed to SlaDetailsModel, so Model exposes the SLA fields read below, and Html is typed to
    /// the same model.
    /// </summary>
    internal sealed class Views_Sla__Detail : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Slas.SlaDetailsModel>
    {
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
            // Both edit URLs carry the SLA id as the slaId route value and are built before any
            // markup, so the two WriteEditLink calls can reuse them.
            string urlEditSla = Url.DefaultAction("Edit", "Sla", new { slaId = Model.iSlaId });
            string urlEditSlaAlertRules = Url.DefaultAction("Index", "SlaAlertRules", new { slaId = Model.iSlaId });
            WriteLiteral("\r\n<div class=\"detail-header\">\r\n    <div class=\"detail-header-info-no-icon\">\r\n        <div class=\"detail-header-info-large mimerex-text-title-detail\">");
            // Write HTML-encodes the SLA name, so markup characters in it appear as text rather
            // than as tags.
            Write(Model.sSla);
            WriteLiteral("</div>\r\n    </div>\r\n</div>\r\n<div class=\"detail-body\">\r\n    <div class=\"detail-section\">\r\n        <div class=\"detail-section-edit\" id=\"editGeneral\">\r\n            <a tabindex=\"1\"");
            // The literal just written ends inside an open <a tag; WriteEditLink must follow
            // immediately to add href and onclick and close the anchor and its wrapping div.
            WriteEditLink(urlEditSla);
            WriteLiteral("        <div class=\"detail-section-name mimerex-text-label-detail\">");
            Write(Localization.Name);
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">");
            Write(Model.sSla);
            WriteLiteral("<br /></div>\r\n");
            // The whole description block, label included, is skipped when the description is null
            // or empty.
            if (!string.IsNullOrEmpty(Model.mSlaDesc))
            {
                WriteLiteral("            <div class=\"detail-section-name mimerex-text-label-detail\">");
                Write(Localization.Description);
                WriteLiteral("</div>\r\n            <div class=\"detail-section-body\">\r\n                <div id=\"ServiceDescription\" onclick=\"serviceDescriptionToggle();\">\r\n");
                if (Model.mSlaDesc != null)
                {
                    WriteLiteral("                        ");
                    // A copy of the current ViewData with extra class and style entries is passed
                    // to the partial, so these entries do not leak into this page's ViewData.
                    var collapseViewData = new ViewDataDictionary(ViewData) { { "class", "pull-right" }, { "style", "absolute" } };
                    // The partial's model is the selector "#ServiceDescExpanded", which matches
                    // the collapsible div written below.
                    Write(await Html.PartialAsync("_CollapseExpand", "#ServiceDescExpanded", collapseViewData));
                    WriteLiteral("\r\n                        <div class=\"in\">\r\n                            <div id=\"ServiceDescriptionCollapsed\">");
                    // The description is written twice, once in the always-shown "in" block and
                    // once in the collapsible block, so the toggle can switch between the two
                    // copies.
                    Write(Model.mSlaDesc);
                    WriteLiteral("</div>\r\n                        </div>\r\n                        <div id=\"ServiceDescExpanded\" class=\"collapse\" data-parent=\"#ServiceDescription\" toggleanotherdiv>\r\n                            <div id=\"ServiceDescriptionExpanded\">");
                    Write(Model.mSlaDesc);
                    WriteLiteral("</div>\r\n                        </div>\r\n");
                }
                WriteLiteral("                </div>\r\n                <div style=\"clear: both\"></div>\r\n            </div>\r\n");
            }
            WriteLiteral("\r\n");
            if (!string.IsNullOrEmpty(Model.sOpeningHours))
            {
                WriteLiteral("            <div class=\"detail-section-name mimerex-text-label-detail\">");
                Write(Localization.OpeningHours);
                WriteLiteral("</div>\r\n            <div class=\"detail-section-body\">");
                Write(Model.sOpeningHours);
                WriteLiteral("<br /></div>\r\n");
            }
            if (Model.nSlaReactionHours.HasValue)
            {
                WriteLiteral("            <div class=\"detail-section-name mimerex-text-label-detail\">");
                Write(Localization.ReactionHours2);
                WriteLiteral("</div>\r\n            <div class=\"detail-section-body\">");
                Write(Model.nSlaReactionHours.Value.ToLocalizedString(null, null));
                WriteLiteral("<br /></div>\r\n            <div style=\"clear: both\"></div>\r\n");
            }
            if (Model.nSlaDeadlineHours.HasValue)
            {
                WriteLiteral("            <div class=\"detail-section-name mimerex-text-label-detail\">");
                Write(Localization.DeadlineHours2);
                WriteLiteral("</div>\r\n            <div class=\"detail-section-body\">");
                Write(Model.nSlaDeadlineHours.Value.ToLocalizedString(null, null));
                WriteLiteral(" ");
                // When Pause is true the deadline gets a suffix, e.g. "<hours> - <paused text>";
                // otherwise an empty string is written after the space.
                Write(Model.Pause ? " - " + Localization.SlaPausedWhenWaitingForRequester : "");
                WriteLiteral("<br /></div>\r\n            <div style=\"clear: both\"></div>\r\n");
            }
            WriteLiteral("        <div class=\"detail-section-name mimerex-text-label-detail\">");
            // The heading shows the full count even though at most five names follow, e.g. 8
            // sections gives "(8)", five names and an ellipsis entry.
            Write(Localization.Services + " (" + Model.Sections.Count.ToString() + ")");
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">\r\n");
            foreach (string section in Model.Sections.Take(5))
            {
                WriteLiteral("                <div class=\"member\">");
                Write(section);
                WriteLiteral("</div>\r\n");
            }
            // The ellipsis appears only when there are more than five sections; with exactly five,
            // all are listed and no ellipsis is written.
            if (Model.Sections.Count() > 5)
            {
                WriteLiteral("                <div class=\"member\">");
                Write(Localization.Dots);
                WriteLiteral("</div>\r\n");
            }
            WriteLiteral("        </div>\r\n    </div>\r\n    <div class=\"detail-section detail-section-border\">\r\n        <div class=\"detail-section-edit\" id=\"editGeneral\">\r\n            <a tabindex=\"1\"");
            WriteEditLink(urlEditSlaAlertRules);
            WriteLiteral("        <div class=\"detail-section-name mimerex-text-label-detail\">");
            Write(Localization.RulesForSendingWarnings);
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">\r\n");
            // Every system-receiver rule is listed with no cap. A count is added only when number
            // exceeds 1, e.g. number 3 gives "name (3)", while 1 gives just "name".
            foreach (SlaRules rule in Model.SlaRuleMembers.Where(x => x.systemReceiver))
            {
                WriteLiteral("                <div class=\"member\">");
                Write(rule.name);
                Write(rule.number > 1 ? " (" + rule.number.ToString() + ")" : "");
                WriteLiteral("</div>\r\n");
            }
            // Rules that are not system receivers are capped at five, after all system-receiver
            // rules, and an ellipsis follows when there are more.
            foreach (SlaRules rule in Model.SlaRuleMembers.Where(x => !x.systemReceiver).Take(5))
            {
                WriteLiteral("                <div class=\"member\">");
                Write(rule.name);
                WriteLiteral("</div>\r\n");
            }
            if (Model.SlaRuleMembers.Where(x => !x.systemReceiver).Count() > 5)
            {
                WriteLiteral("                <div class=\"member\">");
                Write(Localization.Dots);
                WriteLiteral("</div>\r\n");
            }
            WriteLiteral("        </div>\r\n    </div>\r\n</div>\r\n");
        }

        /// <summary>
        /// Completes an anchor that the caller opened with "&lt;a tabindex=\"1\"". It writes the
        /// URL as href and as the argument to openPopup, then writes the edit icon with a localized
        /// title and closes the anchor and the surrounding edit div. The onclick returns
        /// openPopup's result, so a false result stops the browser following href.
        /// </summary>
        private void WriteEditLink(string url)
        {
            WriteLiteral(" href=\"");
            Write(url);
            WriteLiteral("\" onclick=\"return openPopup(event, '");
            Write(url);
            WriteLiteral("');\">\r\n                <div class=\"detail-section-edit__icon icon-ic_fluent_edit_20_regular\" title=\"");
            Write(Localization.Edit);
            WriteLiteral("\"></div>\r\n            </a>\r\n        </div>\r\n");
        }

        /// <summary>
        /// These properties are set through [RazorInject] before ExecuteAsync runs; the default!
        /// initializers only satisfy nullable analysis.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Slas.SlaDetailsModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
