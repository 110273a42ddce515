/*
 * Renders an editable form field for one column value of a ColumnValueWithCustom model. The field
 * has a label, an optional help partial, a text box that fetches suggestions, a hidden column id,
 * a validation message and an optional description. ExecuteAsync first picks the label text, then
 * builds the text box attributes from the column metadata and from optional ViewData keys, and
 * only then writes markup. The field prefix can be rewritten before any output, so the label's for
 * attribute and the text box name both use the rewritten value. The injected Url and Html helpers
 * supply the suggestion URL and the form controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Mimerex.WebApp;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_EditorTemplates_CustomValuesField), @"mvc.1.0.view", @"/Views/Shared/EditorTemplates/CustomValuesField.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    internal sealed class Views_Shared_EditorTemplates_CustomValuesField : RazorPage<ColumnValueWithCustom>
    {
        public override async Task ExecuteAsync()
        {
            // The column title is the fallback label; the table-specific blocks below may replace
            // it.
            var columnLabel = Model.Column.sTitle;

            // For tHdTicket columns, a fixed set of column names maps to specific resource
            // strings. Any other name is looked up as a resource key under Localization.Culture.
            if (Model.Column.sTable == "tHdTicket")
            {
                string resourceColumnLabel = null;

                switch (Model.Column.sColumn)
                {
                    case "iHdTicketSolverOrder":
                        resourceColumnLabel = Localization.Order;
                        break;
                    case "sHdTicketGroup":
                        resourceColumnLabel = Localization.Group;
                        break;
                    case "RelatedAccountId":
                        resourceColumnLabel = Localization.RelatedAccount;
                        break;
                    case "sHdTicketDeviceCode":
                        resourceColumnLabel = Localization.DeviceCode;
                        break;
                    case "Priority":
                        resourceColumnLabel = Localization.Priority;
                        break;
                    case "mHdTicketNotice":
                        resourceColumnLabel = Localization.StartingActNotice;
                        break;
                    default:
                        // GetString returns null when no resource has this name, so the null check
                        // below keeps the column title in that case.
                        resourceColumnLabel = Localization
                            .ResourceManager
                            .GetString(Model.Column.sColumn, Localization.Culture);
                        break;
                }

                if (resourceColumnLabel != null) columnLabel = resourceColumnLabel;
            }

            // tHdTicketCust columns use LocalizedTitle when it is set; a column matches at most
            // one of the two table checks.
            if (Model.Column.sTable == "tHdTicketCust")
            {
                if (Model.Column.LocalizedTitle != null) columnLabel = Model.Column.LocalizedTitle;
            }

            // Only NVarChar columns switch to string suggestions; every other DbType keeps the int
            // variant.
            var dataType = "custom-values-int";

            // Is nvarchar? Then suggest string values
            if (Model.Column.DbType == SqlDbType.NVarChar)
            {
                dataType = "custom-values-string";
            }

            // data-data points at the Suggest action of CustomValues. data-queryparameters carries
            // the section id, the column id and a ColumnType that follows the same NVarChar rule
            // as data-type. The (int?) cast gives null when sectionId is absent.
            // data-showSuggestionsOnClick is true only when the showSuggestionsOnClick key is
            // absent.
            var htmlAttributes = new Dictionary<string, object>
                        {
                            { "class", "form-control CustomValuesField" },
                            { "placeholder", ViewData["placeholder"] },
                            { "data-type", dataType },
                            { "data-data", Url.DefaultAction("Suggest", "CustomValues") },
                            { "data-column", Model.Column.iColumnId },
                            { "data-localized", Model.Column.Localize },
                            { "tabindex", "1" },
                            { "data-queryparameters",
                            JsonHelper.Encode(new {
                                 SectionId = (int?)ViewData["sectionId"],
                                 ColumnId = Model.Column.iColumnId,
                                 ColumnType = Model.Column.DbType == SqlDbType.NVarChar ? "string" : "int" })
                        },
                            {
                                "data-showSuggestionsOnClick",
                                JsonHelper.Encode(!ViewData.ContainsKey("showSuggestionsOnClick"))
                            },
                            { "autocomplete", "off" } // if not set to off, auto-fill gets apply, so the ui is harmed
                        };


            // An absent fixName means false; a present value is cast to bool.
            var fixName = ViewData["fixName"] != null ? (bool)ViewData["fixName"] : false;

            if (fixName)
            {
                string prefix = ViewData.TemplateInfo.HtmlFieldPrefix;
                // Replaces the last dotted segment of the prefix with the column name, so the
                // prefix must contain a dot. For example, "Items[2].Value" with sColumn "Priority"
                // becomes "Items[2].Priority".
                ViewData.TemplateInfo.HtmlFieldPrefix = prefix.Substring(0, prefix.LastIndexOf('.')) + "." + Model.Column.sColumn;
            }

            // showEmpty defaults to true; when it is false and Value is null, the check before the
            // markup skips the whole field.
            var showEmpty = ViewData["showEmpty"] != null ? (bool)ViewData["showEmpty"] : true;

            // Required? Then add attribute data-val-required
            var required = Model.Required;

            // The ViewData flag is OR-ed in, so it can make a field required but never clears a
            // requirement coming from the model.
            if (ViewData["required"] != null)
            {
                required |= (bool)ViewData["required"];
            }

            var disabled = ViewData["disabled"] != null ? (bool)ViewData["disabled"] : false;
            if (disabled)
            {
                htmlAttributes.Add("disabled", true);
            }

            // The data-val pair marks the box for client-side required validation, using the
            // FillInThisField text as its message.
            if (required)
            {
                htmlAttributes.Add("data-val", "true");
                htmlAttributes.Add("data-val-required", Localization.FillInThisField);
            }

            // Accepts either a bool or the string "autofocus"; any other value, or no value,
            // yields false.
            var autofocus = ViewData["autofocus"] is bool ? (bool)ViewData["autofocus"] : ViewData["autofocus"]?.ToString() == "autofocus";

            if (autofocus)
            {
                htmlAttributes.Add("autofocus", "autofocus");
            }

            if (Model.Column.DbType == SqlDbType.NVarChar)
            {
                // A DbLength of -1 is sent as int.MaxValue (no limit); a length of 50 is sent as
                // 50.
                htmlAttributes.Add("data-maxlength", Model.Column.DbLength == -1 ? int.MaxValue : Model.Column.DbLength);
            }

            // With labelSuffix "X" the label targets "prefix.ValueX"; an empty suffix gives
            // "prefix.Value"; without the key the label targets the prefix itself.
            var suffix = ViewData["labelSuffix"] != null ? ".Value" + (string)ViewData["labelSuffix"] : "";

            WriteLiteral("\r\n");
            // Both operands are evaluated, but with bools the result equals ||: the field renders
            // if there is a value or empty fields are shown.
            if (Model.Value != null | showEmpty)
            {
                WriteLiteral("    <label");
                BeginWriteAttribute("for", " for=\"", 3972, "\"", 4028, 2);
                WriteAttributeValue("", 3978, (object)ViewData.TemplateInfo.HtmlFieldPrefix, 3978, 38, false);
                WriteAttributeValue("", 4016, suffix, 4016, 12, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(columnLabel);
                WriteLiteral("</label>");
                // The required marker is written after the closing label tag, not inside it.
                Write(required ? " *" : "");
                if (!string.IsNullOrEmpty(Model.Column.LocalizedDescription))
                {
                    WriteLiteral("        ");
                    // When the column has a description, the _Help partial renders, receiving
                    // helpTitle and an onclick that calls ShowOrHideColumnDesription.
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "1f5be4cec93b82bd58234d376fabb217991f310597fcaf181932c49aef99062d10396", async() => {
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
                    __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
                    __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                    // The partial gets a ViewDataDictionary built from the page's ViewData plus
                    // the two help entries.
                    __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new ViewDataDictionary(ViewData)
                                                                                      {
                                                                                          { "helpTitle", Model.Column.LocalizedDescription },
                                                                                          { "onclick", "ShowOrHideColumnDesription(this); return false;" }
                                                                                      };
                    __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                    await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                    // If the partial tag helper left the content unmodified, the element's own
                    // (empty) child content is rendered.
                    if (!__tagHelperExecutionContext.Output.IsContentModified)
                    {
                        await __tagHelperExecutionContext.SetOutputContentAsync();
                    }
                    Write(__tagHelperExecutionContext.Output);
                    __tagHelperExecutionContext = __tagHelperScopeManager.End();
                    WriteLiteral("\r\n");
                }

                WriteLiteral("    <div class=\"suggestbox-wrapper\">\r\n        ");
                // An empty name makes the text box use HtmlFieldPrefix as its name and id, so a
                // fixName rewrite changes the posted field name.
                Write(Html.TextBox("", Model.Value == null ? string.Empty : Model.Value, htmlAttributes));
                WriteLiteral("\r\n        ");
                // The hidden input is named ColumnId under the current prefix, so the column id
                // posts back with the value.
                Write(Html.Hidden("ColumnId", Model.Column.iColumnId));
                WriteLiteral("\r\n        ");
                // An empty name shows validation errors for the prefix field itself.
                Write(Html.ValidationMessage(""));
                WriteLiteral("\r\n");
                if (!string.IsNullOrEmpty(Model.Column.LocalizedDescription))
                {
                    // The description is also written inline, in addition to the help partial
                    // above.
                    WriteLiteral("            <span class=\"help-block column-description\">");
                    Write(Model.Column.LocalizedDescription);
                    WriteLiteral("</span>\r\n");
                }

                WriteLiteral("    </div>\r\n");
            }
        }

        /// <summary>
        /// These helpers are assigned before ExecuteAsync runs; Url and Html are the ones used
        /// above.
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
        public IHtmlHelper<Mimerex.WebApp.Models.Database.ColumnValueWithCustom> Html { get; private set; } = default!;
        /// <summary>
        /// Holds the context of the tag helper being run, set by Begin and replaced by End.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use and bound to the page's start and end writing-scope methods, so tag
        /// helper content is written within those scopes.
        /// </summary>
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
        /// <summary>
        /// Static and shared by every instance: it names the partial view "_Help".
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", (object)"_Help", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
