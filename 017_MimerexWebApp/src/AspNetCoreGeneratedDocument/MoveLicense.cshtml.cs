/*
 * Renders the form for moving selected licenses to another device or user, to a cost center, or to
 * both, and posts it to the MoveLicensePost action of the Object controller. Two checkboxes each
 * control a block that holds that option's input. The block's starting visibility comes from the
 * model, and a script in the "scripts" section slides it open or shut when the checkbox changes.
 * Hidden fields send LicenseIds, PerMachine, ObjectId and IsPopup back with the post, so the
 * action and any re-rendered form get the same context.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Object_Detail_MoveLicense), @"mvc.1.0.view", @"/Views/AM/Object/Detail/MoveLicense.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Localization;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;
    using System.Text.Encodings.Web;
    
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"4921d6a77df7d1e1eff5aa5b875096af151060b61e77cda5adabd842156c518e", @"/Views/AM/Object/Detail/MoveLicense.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/AM/Object/Detail/MoveLicense.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_AM_Object_Detail_MoveLicense : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.MoveLicenseViewModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
            // A non-null ViewBag.isPopup takes precedence. Otherwise the "Popup" parameter must
            // equal "True" exactly, because C# string == is case-sensitive, so "true" yields
            // false. This runs before the hidden IsPopup field below is written, so the posted
            // value matches what was decided here.
            Model.IsPopup = ViewBag.isPopup != null ? ViewBag.isPopup : Context.GetParam("Popup") == "True";
            Layout = "~/Views/Shared/_Layout.cshtml";
            ViewBag.Title = Mimerex.WebApp.Resources.Localization.MoveLicense;
            WriteLiteral("\r\n");
            // The id "MoveLicense" is the selector that initComponents uses in the scripts
            // section. Everything written inside the using block, including the hidden fields and
            // the anti-forgery token, falls inside the form element and is posted with it.
            using (Html.BeginForm("MoveLicensePost", "Object", FormMethod.Post, new { id = "MoveLicense" }))
            {
                Write(Html.ValidationSummaryBootstrap(true));
                WriteLiteral("    <div class=\"col-md-12 no-col-padding form-col\">\r\n        <div class=\"admin-row mimerex-field form-group checkbox\">\r\n            ");
                Write(Html.CheckBoxFor(m => m.MoveToObject, new { tabindex = "1" }));
                WriteLiteral("\r\n            ");
                // PerMachine chooses between the "to device" and "to user" label texts. The same
                // flag restricts the suggestion search below to computers or to users.
                Write(Html.LabelFor(m => m.MoveToObject, Model.PerMachine ? Mimerex.WebApp.Resources.Localization.MoveLicensesToDevice : Mimerex.WebApp.Resources.Localization.MoveLicensesToUser));
                WriteLiteral("\r\n            <div id=\"moveToObjectBlock\"");
                BeginWriteAttribute("style", " style=\"", 897, "\"", 965, 1);
                // The starting display follows MoveToObject, so a form re-rendered with the box
                // ticked shows the block open. The script only toggles the block and never reads
                // the checked state, so this starting state must match the checkbox, or the two
                // stay inverted.
                WriteAttributeValue("", 905, Model.MoveToObject ? "display: block;" : "display: none;", 905, 60, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n                ");
                // The search is limited to computers when PerMachine is true and to users
                // otherwise. The current TargetObjectId is passed along as addToSuggestion.
                Write(Html.EditorFor(m => m.TargetObjectId, "Device", new
                {
                    url = Url.DefaultAction("SuggestComputersOrUsers", "Search", new { onlyComputers = Model.PerMachine, onlyUsers = !Model.PerMachine, addToSuggestion = Model.TargetObjectId }),
                    required = true,
                    disabled = false
                }));
                WriteLiteral("\r\n            </div>\r\n        </div>\r\n\r\n        <div class=\"admin-row mimerex-field form-group checkbox\">\r\n            ");
                Write(Html.CheckBoxFor(m => m.MoveToCostCenter, new { tabindex = "1" }));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.MoveToCostCenter, Mimerex.WebApp.Resources.Localization.MoveLicensesToCostCenter));
                WriteLiteral("\r\n            <div id=\"moveToCostCenterBlock\"");
                BeginWriteAttribute("style", " style=\"", 1589, "\"", 1661, 1);
                // The cost-center block uses the same rule: it starts visible only when
                // MoveToCostCenter is true, and the script flips it from there.
                WriteAttributeValue("", 1597, Model.MoveToCostCenter ? "display: block;" : "display: none;", 1597, 64, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n                ");
                // The PropertyValue editor template receives the CostCentre field type and the
                // localized label through the anonymous object.
                Write(Html.EditorFor(m => m.CostCenter, "PropertyValue", new
                {
                    label = Mimerex.WebApp.Resources.Localization.CostCenter,
                    required = true,
                    fieldType = Mimerex.WebApp.Models.AM.Licenses.PropertyFieldType.CostCentre
                }));
                WriteLiteral("\r\n            </div>\r\n        </div>\r\n\r\n        <div class=\"admin-form-section-area\">\r\n            <div class=\"form-buttons\">\r\n                <button tabindex=\"1\" type=\"submit\" class=\"btn btn-primary\">");
                Write(Mimerex.WebApp.Resources.Localization.Ok);
                WriteLiteral("</button>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
                // The anti-forgery token is emitted inside the form so that the POST carries it.
                Write(Html.AntiForgeryToken());
                Write(Html.HiddenFor(m => m.LicenseIds));
                // PerMachine is posted back so that a re-rendered form keeps the same
                // device-or-user label and search filter.
                Write(Html.HiddenFor(m => m.PerMachine));
                Write(Html.HiddenFor(m => m.ObjectId));
                Write(Html.HiddenFor(m => m.IsPopup));
            }
            WriteLiteral("\r\n");
            // The layout renders this section. The selectors #MoveToObject and #MoveToCostCenter
            // are the ids CheckBoxFor derives from the property names, so renaming either property
            // breaks the toggle.
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    <script>\r\n        initComponents('#MoveLicense');\r\n\r\n        $('#MoveToObject').change(function () {\r\n            $('#moveToObjectBlock').slideToggle(300);\r\n        });\r\n\r\n        $('#MoveToCostCenter').change(function () {\r\n            $('#moveToCostCenterBlock').slideToggle(300);\r\n        });\r\n    </script>\r\n");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// The view activator sets these RazorInject properties before ExecuteAsync runs. Url and
        /// Html are the ones used in the page body.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.ViewModels.MoveLicenseViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
