/*
 * Renders an editor for a string model value: a label, or a person display when a person is
 * supplied, then a text box or text area, hidden fields carrying the HTML-format flags, a
 * validation message and help text. ExecuteAsync first reads many ViewData options, each with its
 * own default, and folds them into one attribute dictionary. It then writes markup in order. The
 * whole field is written only when TicketMetadataProvider.ShouldDisplay returns true and the value
 * is non-empty or showEmpty is set. Every attribute, including the locale and style ones added in
 * the upload branch, must be in the dictionary before TextArea or TextBox reads it.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_EditorTemplates_StringField), @"mvc.1.0.view", @"/Views/Shared/EditorTemplates/StringField.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    using Mimerex.WebApp.Controllers;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.Models.Database;
    using Mimerex.WebApp.Models.Metadata;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.API.Common;

    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"80b0bcef8b0fd3b17094b5191d1c30c16f811e83cb30e4e83fa3fcec12e8da7e", @"/Views/Shared/EditorTemplates/StringField.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/EditorTemplates/StringField.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_EditorTemplates_StringField : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Names the partial to render for help text; its value is copied into
        /// PartialTagHelper.Name when the help partial runs.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_Help", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the tag helper being run; it is set by the scope manager's Begin
        /// and restored by End around the help partial.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built on first access with the page's writing-scope callbacks, so pages that never show
        /// help never create it.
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
        /// <summary>
        /// Replaced by a new instance from CreateTagHelper each time the help partial is rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
    WriteLiteral("\r\n");
#nullable restore
#line (2,1)-(3,1) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"

    // Stays null unless Model is a string, so any other model type renders an empty control.
    string value = null;

    // Only used when the upload branch adds the locale attribute, but it is computed on every
    // render.
    var localeAbbr = PersonPrincipal.CurrentPerson.GetLocaleAbbr();

    if (Model is string)
        value = (string)Model;

    // the label under the names its callers pass it (label, LabelName, labelResource, LabelText, PropertyName, Caption, ...)
    string label = (ViewData["label"] ?? ViewData["LabelName"] ?? ViewData["labelResource"] ?? ViewData["LabelText"] ?? ViewData["PropertyName"]
        ?? ViewData["labelTextValue"] ?? ViewData["Caption"] ?? ViewData["MimerexLabelResourceString"] ?? ViewData["name"])?.ToString();
    // Defaults to true; a stored value that is not a bool makes the unboxing cast throw
    // InvalidCastException, as with the other bool options below.
    bool showLabel = ViewData["showLabel"] != null ? (bool)ViewData["showLabel"] : true;

    // Metadata fallbacks apply only when the label is shown; with showLabel false and no label
    // passed, label stays null and the whole label block, including the required star and help
    // partial, is skipped.
    if (showLabel)
    {
        if (string.IsNullOrEmpty(label))
            label = ViewData.ModelMetadata.DisplayName;
        if (string.IsNullOrEmpty(label))
            label = ViewData.ModelMetadata.PropertyName;
    }

    // A non-null person switches the label to the person display and appends a colon to the label
    // text.
    tPerson person = (tPerson)ViewData["person"];
    bool showPreferedLanguage = ViewData["showPreferedLanguage"] != null && (bool)ViewData["showPreferedLanguage"];

    // Falls back to an empty sequence, so AddRange below never receives null.
    IEnumerable<tPerson> requestParticipants = ViewData["requestParticipants"] != null ? (IEnumerable<tPerson>)ViewData["requestParticipants"] : Enumerable.Empty<tPerson>();

    // Empty values still render unless a caller passes false.
    bool showEmpty = ViewData["showEmpty"] != null ? (bool)ViewData["showEmpty"] : true;

    string labelSuffix = ViewData["labelSuffix"] != null ? ((string)ViewData["labelSuffix"]) : "";

    bool includeImageUpload = ViewData["includeImageUpload"] != null ? (bool)ViewData["includeImageUpload"] : true;

    // A non-empty id turns on the hidden upload input, the uniqueid attribute and multi-line mode.
    Guid uniqueCommentdId = ViewData["UniquedId"] != null ? (Guid)ViewData["UniquedId"] : System.Guid.Empty;

    bool multiLine = ViewData["multiline"] != null ? (bool)ViewData["multiline"] : false;
    // Only written as the rows attribute when multiLine is true.
    int rows = ViewData["rows"] != null ? (int)ViewData["rows"] : 7;

    // The as-cast yields null for a missing or non-int value instead of throwing.
    int? ticketId = ViewData["ticketId"] as int?;
    string cssClass = ViewData["class"] != null ? (string)ViewData["class"] : "form-control";
    bool defaultFormatHtml = ViewData["defaultformathtml"] != null ? (bool)ViewData["defaultformathtml"] : true;

    // Re-reads the same key; any non-empty id forces a text area whatever the multiline option
    // says.
    if (((Guid)(ViewData["UniquedId"] ?? default(Guid))) != Guid.Empty)
    {
        multiLine = true;
    }
    string help = (string)ViewData["help"];

    // Zero or less means no maxlength attribute is written.
    int maxLength = ViewData["maxLength"] != null ? (int)ViewData["maxLength"] : 0;

    // Accepts either a bool or the string "autofocus"; any other value, such as "true" as a
    // string, gives false.
    var autofocus = ViewData["autofocus"] is bool
        ? (bool)ViewData["autofocus"]
        : (ViewData["autofocus"]?.ToString() == "autofocus");

    // Computed after the forced multi-line step, so a non-empty UniquedId together with resizeable
    // true yields a resizable text area.
    bool isResizable = multiLine && (ViewData["resizeable"] != null ? (bool)ViewData["resizeable"] : false);
    bool onlyHtml = ViewData["onlyHtml"] != null ? (bool)ViewData["onlyHtml"] : false;
    bool htmlEditorInit = ViewData["htmlEditorInit"] != null ? (bool)ViewData["htmlEditorInit"] : false;

    object container = ViewData["container"];
    bool show = TicketMetadataProvider.ShouldDisplay(ViewData.ModelMetadata, container, true);
    // ViewData["required"] is ORed in below, so it can add the requirement but never clear one set
    // by metadata.
    bool required = ViewData.ModelMetadata.IsRequired;
    bool disabled = ViewData["disabled"] != null ? (bool)ViewData["disabled"] : false;
    bool readOnly = ViewData["readOnly"] != null ? (bool)ViewData["readOnly"] : false;
    bool showUserPresence = ViewData["showUserPresence"] != null ? (bool)ViewData["showUserPresence"] : false;
    bool showValidationMessage = ViewData["showValidationMessage"] != null ? (bool)ViewData["showValidationMessage"] : true;
    // Depends only on whether the key exists: even ViewData["showSuggestionsOnClick"] = true makes
    // this false.
    bool showSuggestionOnClick = !ViewData.ContainsKey("showSuggestionsOnClick");

    string autocomplete = ViewData["autocomplete"] != null ? (string)ViewData["autocomplete"] : "";

    if (ViewData["required"] != null)
        required |= (bool)ViewData["required"];

    // Classes are appended to the base, so with both flags set and no class option the result is
    // "form-control resizable-box only-html".
    if (isResizable)
    {
        cssClass += " resizable-box";
    }
    if (onlyHtml)
    {
        cssClass += " only-html";
    }

    var checkAttLimit = ViewData["checkAttLimit"] != null ? (bool)ViewData["checkAttLimit"] : false;

    // Base attributes for the control; placeholder may be null, and the further attributes below
    // are added conditionally.
    var attrs = new Dictionary<string, object>
    {
        { "class", cssClass },
        { "placeholder", ViewData["placeholder"] },
        { "data-showSuggestionsOnClick", JsonHelper.Encode(showSuggestionOnClick) },
        { "tabindex", "1" }
    };

    if (disabled)
    {
        attrs.Add("disabled", true);
    }

    if (readOnly)
    {
        attrs.Add("readonly", "readonly");
    }

    if (multiLine)
    {
        attrs.Add("rows", rows);
    }

    // The attribute is written only when the flag is false, so its absence means HTML formatting.
    if (defaultFormatHtml == false)
    {
        attrs.Add("defaultformathtml", defaultFormatHtml);
    }

    if (uniqueCommentdId.CompareTo(Guid.Empty) != 0)
    {
        attrs.Add("uniqueid", uniqueCommentdId);
    }

    // Adds client-side required validation with the localized message, for metadata-required and
    // ViewData-required fields alike.
    if (required)
    {
        attrs.Add("data-val", "true");
        attrs.Add("data-val-required", Localization.FillInThisField);
    }

    if (maxLength > 0)
        attrs.Add("maxlength", maxLength);

    // Starts from defaultFormatHtml and is overridden by a request item keyed by the field prefix
    // plus ".IsHtml"; for prefix "Body" the key is "Body.IsHtml", and a value of "True" or "true"
    // gives true while "False" gives false.
    bool isHtml = defaultFormatHtml;
    var ispHtmlItem = ViewContext.HttpContext.Items[ViewData.TemplateInfo.HtmlFieldPrefix + ".IsHtml"];
    if (ispHtmlItem != null)
    {
        isHtml = ispHtmlItem.ToString().StartsWith("true", StringComparison.CurrentCultureIgnoreCase);
    }

    // set autofocus
    if (autofocus)
    {
        attrs.Add("autofocus", "autofocus");
    }

    // autocomplete attribute
    if (!string.IsNullOrEmpty(autocomplete))
    {
        attrs.Add("autocomplete", autocomplete);
    }

    // With a person present the label gets the no-colon class and its own colon: "Requester"
    // becomes "Requester:".
    string extraLabelClass = "";
    if (person != null)
    {
        extraLabelClass = "no-colon";
        label += ":";
    }

    #line default
    #line hidden
#nullable disable

                // Gates all output for the field; when this is false nothing at all is written.
                if (show && (!string.IsNullOrEmpty(value) || showEmpty))
        {

#nullable restore
#line (144,37)-(146,14) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
// Upload support applies only to HTML fields, and the hidden upload input only when a non-empty
// unique id was supplied.
if (includeImageUpload && isHtml)
            {
                if (uniqueCommentdId.CompareTo(Guid.Empty) != 0)
                {

#line default
#line hidden
#nullable disable

#nullable restore
#line (148,9)-(149,13) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
Write(Html.Hidden("CustomFormHtml", true));

#line default
#line hidden
#nullable disable

#nullable restore
#line (150,9)-(152,13) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
// Added to the same attribute dictionary the control is built from below, so these reach the text
// area or text box.
attrs.Add("locale", localeAbbr);
                    attrs.Add("ServiceDesk_HtmlStyle", DbProperty.ServiceDesk_HtmlStyle);

#line default
#line hidden
#nullable disable

    // Carries the unique id for uploads, followed by a bare checkAttLimit attribute when
    // checkAttLimit is set.
    WriteLiteral("        <input name=\"BodyHtmlUniqueidUploadId\" type=\"hidden\"");
    BeginWriteAttribute("value", " value=\"", 5870, "\"", 5895, 1);
#nullable restore
#line (153,49)-(153,66) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
WriteAttributeValue("", 5878, uniqueCommentdId, 5878, 17, false);

#line default
#line hidden
#nullable disable
    EndWriteAttribute();
    WriteLiteral(" ");
#nullable restore
#line (153,67)-(153,111) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
Write(checkAttLimit ? "checkAttLimit" : string.Empty);

#line default
#line hidden
#nullable disable

    WriteLiteral(">\r\n");
#nullable restore
#line (154,13)-(157,13) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
}
            }

            // Covers the label or person display, the required star and the help partial; the
            // control itself is written whether or not a label exists.
            if (label != null)
            {
                
                
#line default
#line hidden
#nullable disable
#nullable restore
#line (160,17)-(176,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
if (person != null)
                {
                    // The person comes first, followed by the request participants, and the list
                    // is handed to the PersonField display template.
                    var persons = new List<tPerson>();
                    persons.Add(person);
                    persons.AddRange(requestParticipants);

#line default
#line hidden
#nullable disable

                Write(Html.DisplayFor(m => persons, "PersonField", new { Label = label, TicketId = ticketId, RequestParticipant = true, LabelStyle = "form", ShowPreferredLanguage = showPreferedLanguage }));

#nullable restore
#line (176,17)-(177,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable

    // The for attribute joins the field prefix and labelSuffix; the class is empty or "no-colon".
    WriteLiteral("            <label");
    BeginWriteAttribute("for", " for=\"", 6407, "\"", 6463, 2);
#nullable restore
#line (178,31)-(178,72) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
WriteAttributeValue("", 6413, ViewData.TemplateInfo.HtmlFieldPrefix, 6413, 38, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (178,72)-(178,90) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
WriteAttributeValue("", 6451, labelSuffix, 6451, 12, false);

#line default
#line hidden
#nullable disable
    EndWriteAttribute();
    BeginWriteAttribute("class", " class=", 6464, "", 6482, 1);
#nullable restore
#line (178,109)-(178,120) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
WriteAttributeValue("", 6471, extraLabelClass, 6471, 11, false);

#line default
#line hidden
#nullable disable
    EndWriteAttribute();
    WriteLiteral(">");
#nullable restore
#line (178,130)-(178,136) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
Write(label);

#line default
#line hidden
#nullable disable
    WriteLiteral("</label>\r\n");
#nullable restore
#line (179,17)-(180,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
}

#line default
#line hidden
#nullable disable

#nullable restore
#line (180,33)-(181,16) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
// Marks required fields with a star after the label or person display.
Write(required ? " *" : "");

#line default
#line hidden
#nullable disable

#nullable restore
#line (181,26)-(187,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
if (!string.IsNullOrEmpty(help))
                {
                    
                    // A fresh dictionary rather than the page's ViewData, so the help partial sees
                    // only helpTitle and the onclick handler.
                    var viewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary()) { { "helpTitle", help }, {"onclick", "ShowOrHideColumnDesription(this); return false;" } };

#line default
#line hidden
#nullable disable

    WriteLiteral("            ");
                // Runs the partial tag helper inside its own scope: helpers run, default content
                // is set only if none was produced, the output is written, and End restores the
                // previous context.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "80b0bcef8b0fd3b17094b5191d1c30c16f811e83cb30e4e83fa3fcec12e8da7e15329", async() => {
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = viewData;
                __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
    WriteLiteral("\r\n");
#nullable restore
#line (186,17)-(187,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
}
                }

                if (multiLine)
                {

#line default
#line hidden
#nullable disable

#nullable restore
#line (188,17)-(189,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
// An empty expression names the control after the template's field prefix, so it posts back under
// the model's own name.
Write(Html.TextArea("", value, attrs));

#line default
#line hidden
#nullable disable

#nullable restore
#line (189,17)-(190,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
}
                else
                {

#line default
#line hidden
#nullable disable

#nullable restore
#line (190,21)-(191,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
Write(Html.TextBox("", value, attrs));

#line default
#line hidden
#nullable disable

#nullable restore
#line (191,17)-(192,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
}

#line default
#line hidden
#nullable disable

#nullable restore
#line (192,17)-(192,51) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
// Both hidden values are named relative to the field prefix; nameof gives the name
// "defaultFormatHtml".
Write(Html.Hidden("IsHtml", isHtml));

#line default
#line hidden
#nullable disable

#nullable restore
#line (192,51)-(192,108) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
Write(Html.Hidden(nameof(defaultFormatHtml), defaultFormatHtml));

#line default
#line hidden
#nullable disable

#nullable restore
#line (193,17)-(194,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
if (showValidationMessage)
                {

#line default
#line hidden
#nullable disable

#nullable restore
#line (194,21)-(195,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
// The empty expression targets the validation state of this field itself.
Write(Html.ValidationMessage(""));

#line default
#line hidden
#nullable disable

#nullable restore
#line (195,17)-(196,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
}

#line default
#line hidden
#nullable disable

#nullable restore
#line (196,17)-(198,17) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
// Help text is written again here as a span below the control, independent of whether a label was
// shown.
if (!string.IsNullOrEmpty(help))
                {

#line default
#line hidden
#nullable disable

    WriteLiteral("        <span class=\"help-block column-description\">");
#nullable restore
#line (199,63)-(199,67) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
Write(help);

#line default
#line hidden
#nullable disable

    WriteLiteral("</span>\r\n");
#nullable restore
#line (200,17)-(203,13) 1 "/Views/Shared/EditorTemplates/StringField.cshtml"
}
            }

#line default
#line hidden
#nullable disable

    }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// These properties are set through RazorInject before ExecuteAsync runs; Html is the
        /// helper the page writes its fields with.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
