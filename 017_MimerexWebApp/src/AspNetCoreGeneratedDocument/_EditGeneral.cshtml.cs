/*
 * Renders the General part of the section edit form for a SectionEditModel as HTML, inside an
 * expandable, initially expanded FormSection tag helper whose title is the localized General text.
 * ExecuteAsync first computes two local strings, then registers the form body as an async
 * child-content delegate, configures and runs the tag helper, and writes its output. The body runs
 * through that delegate when the tag helper's content is produced. Each field comes from an Html
 * helper template bound to a model property through a lambda. The target-section picker and its
 * label appear only for an existing section with UseTargetSection set; the shortcut checkbox
 * appears only for a new section, where iHdSectionId is 0.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Section__EditGeneral), @"mvc.1.0.view", @"/Views/Section/_EditGeneral.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using Resources = Mimerex.WebApp.Resources;
    using System;
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
    #line (3,2)-(4,64) "/Views/_ViewImports.cshtml"
using Mimerex.WebApp;
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (5,2)-(6,34) "/Views/_ViewImports.cshtml"
using Mimerex.WebApp.TagHelpers;

#line default
#line hidden
    #nullable disable
    /// <summary>
    /// The view class derives from RazorPage with SectionEditModel as its model type, so Model and
    /// the typed Html helper expose that model's properties to the lambdas in ExecuteAsync.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"7d766a8720e5017c207d0bb60a00fd612dafcd4eef16ee311d948343fea2dda2", @"/Views/Section/_EditGeneral.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Section/_EditGeneral.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Section__EditGeneral : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SectionEditModel>
    {
        /// <summary>
        /// Holds the context of the tag helper element currently being rendered; it is set by the
        /// scope manager's Begin and restored by End, so it is only meaningful between those two
        /// calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner per page instance; it runs every tag helper added to the current execution
        /// context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Receives the rendered text of a tag helper attribute between
        /// BeginWriteTagHelperAttribute and EndWriteTagHelperAttribute, before that text is
        /// assigned to a tag helper property.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the lazily created scope manager below; it stays null until the first
        /// tag helper element is rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The manager is built on first access and then reused, so nested Begin and End
                // calls all share one stack of scopes.
                if (__backed__tagHelperScopeManager == null)
                {
                    // The manager receives the page's start and end writing-scope callbacks, so a
                    // tag helper's child content is written to a separate buffer rather than
                    // straight to the response.
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Instance of the form-section tag helper that wraps the whole form body; it is created
        /// inside ExecuteAsync before its properties are set.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.FormSection __Mimerex_WebApp_TagHelpers_FormSection;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            #nullable restore
            #line (17,2)-(22,7) "/Views/Section/_EditGeneral.cshtml"
 
    // Shared classes for the half-width editors; each two-column block below adds
    // hideOnSectionShortcut to this value.
    string twoColumnsClass = "col-sm-6 col-md-6 no-col-padding form-group two-column-editor";
    // By default the target-section block is indented and hidden with display:none.
    string targetSectionInputStyle = "margin-left:20px;display:none;";
    // The block becomes visible only for a saved section (id above 0) that already uses a target
    // section. For example, iHdSectionId 0 keeps it hidden, while iHdSectionId 7 with
    // UseTargetSection true clears the style.
    if (Model.iHdSectionId > 0 && Model.UseTargetSection)
    {
        targetSectionInputStyle = "";
    }

#line default
#line hidden
            #nullable disable
            WriteLiteral("\r\n");
            // Opens the mimerex-formsection element with both a start and an end tag. The lambda
            // that follows is the element's child content and is not run at this point.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-formsection", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "7d766a8720e5017c207d0bb60a00fd612dafcd4eef16ee311d948343fea2dda24463", async() => {
                WriteLiteral("\r\n    <div class=\"col-md-12 no-col-padding form-col\">\r\n        <div class=\"row admin-row form-group\">\r\n            ");
                #nullable restore
#line 28 "/Views/Section/_EditGeneral.cshtml"
       // Section name editor using the StringField template; the anonymous object passes the label
       // text, focus and autofocus options to that template.
       Write(Html.EditorFor(m => m.sHdSectionShort, "StringField", new { LabelName = Resources.Localization.ServiceName, SetFocus = true, DisableInherit = 1, AdditionalProperties = "autofocus" }));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n        </div>\r\n\r\n        <div");
                // Starts a class attribute made of two values: the shared twoColumnsClass
                // variable, then the literal hideOnSectionShortcut joined with a space. The
                // numeric arguments are source positions and lengths, and 2 is the number of
                // values that follow.
                BeginWriteAttribute("class", " class=\"", 785, "\"", 831, 2);
                WriteAttributeValue("", 793, twoColumnsClass, 793, 16, false);
#nullable restore
#line 32 "/Views/Section/_EditGeneral.cshtml"
WriteAttributeValue(" ", 809, "hideOnSectionShortcut", 810, 22, true);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\r\n            ");
                #nullable restore
#line 33 "/Views/Section/_EditGeneral.cshtml"
       Write(Html.EditorFor(m => m.sHdSectionEmail, "StringField", new { LabelName = Resources.Localization.Email, SetFocus = true, DisableInherit = 1, AdditionalProperties = "autofocus" }));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n        </div>\r\n\r\n        <div");
                BeginWriteAttribute("class", " class=\"", 1025, "\"", 1071, 2);
                WriteAttributeValue("", 1033, twoColumnsClass, 1033, 16, false);
#nullable restore
#line 36 "/Views/Section/_EditGeneral.cshtml"
WriteAttributeValue(" ", 1049, "hideOnSectionShortcut", 1050, 22, true);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\r\n            ");
                #nullable restore
#line 37 "/Views/Section/_EditGeneral.cshtml"
       Write(Html.EditorFor(m => m.sHdSectionPhone, "StringField", new { LabelName = Resources.Localization.Phone, SetFocus = false, DisableInherit = 1, AdditionalProperties = "autofocus" }));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n        </div>\r\n\r\n        <div class=\"row admin-row form-group\" style=\"clear:both\">\r\n            <div class=\"form-group\" id=\"editor\">\r\n                ");
                #nullable restore
#line 42 "/Views/Section/_EditGeneral.cshtml"
           // The description uses the rich text option of the StringField template instead of a
           // multiline box.
           Write(Html.EditorFor(m => m.DescriptionHtml, "StringField", new { LabelName = Resources.Localization.Description, isMultiline = false, richTextEditor = true }));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n                ");
                #nullable restore
#line 43 "/Views/Section/_EditGeneral.cshtml"
           // Sends mHdSectionDesc back on post as a hidden input next to the rich text editor for
           // DescriptionHtml.
           Write(Html.HiddenFor(m => m.mHdSectionDesc));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n            </div>\r\n        </div>\r\n\r\n        <div class=\"row admin-row form-group hideOnSectionShortcut\">\r\n            ");
                #nullable restore
#line 47 "/Views/Section/_EditGeneral.cshtml"
       // Process selector with the ProcessField template. The whole Model is passed as Data, and
       // the first option is a clearing entry labelled with the localized Process text.
       Write(Html.EditorFor(m => m.TicketTypeId, "ProcessField", new { AdditionalProperties = "form-control", SetFocus = true, Data = Model, DisableInherit = 1, ClearFirstOption = Resources.Localization.Process, HasFirstOptionClearValue = true }));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n        </div>\r\n\r\n        <div");
                BeginWriteAttribute("class", " class=\"", 1915, "\"", 1961, 2);
                WriteAttributeValue("", 1923, twoColumnsClass, 1923, 16, false);
#nullable restore
#line 50 "/Views/Section/_EditGeneral.cshtml"
WriteAttributeValue(" ", 1939, "hideOnSectionShortcut", 1940, 22, true);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\r\n            ");
                #nullable restore
#line 51 "/Views/Section/_EditGeneral.cshtml"
       Write(Html.EditorFor(m => m.sHdSectionMessageTagPrefix, "StringField", new { LabelName = Resources.Localization.TicketTagPrefix, SetFocus = true, DisableInherit = 1, AdditionalProperties = "autofocus" }));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n        </div>\r\n\r\n        <div");
                BeginWriteAttribute("class", " class=\"", 2176, "\"", 2222, 2);
                WriteAttributeValue("", 2184, twoColumnsClass, 2184, 16, false);
#nullable restore
#line 54 "/Views/Section/_EditGeneral.cshtml"
WriteAttributeValue(" ", 2200, "hideOnSectionShortcut", 2201, 22, true);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\r\n            ");
                #nullable restore
#line 55 "/Views/Section/_EditGeneral.cshtml"
       Write(Html.EditorFor(m => m.sHdSectionMessageTagSuffix, "StringField", new { LabelName = Resources.Localization.TicketTagSuffix, SetFocus = true, DisableInherit = 1, AdditionalProperties = "autofocus" }));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n        </div>\r\n        <div class=\"clearfix\"></div>\r\n\r\n        <div class=\"row admin-row form-group hideOnSectionShortcut\">\r\n            ");
                #nullable restore
#line 59 "/Views/Section/_EditGeneral.cshtml"
       Write(Html.LabelFor(m => m.DefaultLanguageId, Resources.Localization.Locale));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n            ");
                #nullable restore
#line 60 "/Views/Section/_EditGeneral.cshtml"
       // Locale dropdown whose items come from Model.AllEnabledLocales. The option matching
       // DefaultLanguageId is selected, and the anonymous object supplies the element's id and CSS
       // classes.
       Write(Html.DropDownListFor(m => m.DefaultLanguageId, Model.AllEnabledLocales, new { Id = "DefaultLanguageId", @class = "custom-select form-control", Data = Model, DisableInherit = 1 }));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n        </div>\r\n\r\n        <div class=\"row admin-row form-group hideOnSectionShortcut\">\r\n            ");
                #nullable restore
#line 63 "/Views/Section/_EditGeneral.cshtml"
       Write(Html.LabelFor(m => m.DefaultTimeZone, Resources.Localization.TimeZone));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n            ");
                #nullable restore
#line 64 "/Views/Section/_EditGeneral.cshtml"
       // Time zone dropdown built the same way from Model.AllTimeZones, selecting the option that
       // matches DefaultTimeZone.
       Write(Html.DropDownListFor(m => m.DefaultTimeZone, Model.AllTimeZones, new { Id = "DefaultTimeZone", @class = "custom-select form-control", Data = Model, DisableInherit = 1 }));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n        </div>\r\n\r\n        <div class=\"row admin-row form-group hideOnSectionShortcut\">\r\n            ");
                #nullable restore
#line 67 "/Views/Section/_EditGeneral.cshtml"
       Write(Html.EditorFor(m => m.bHdSectionFolder, "BoolField", new { LabelName = Resources.Localization.FolderCannotCreateTickets }));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n        </div>\r\n\r\n        <div class=\"row admin-row form-group hideOnSectionShortcut\">\r\n            ");
                #nullable restore
#line 70 "/Views/Section/_EditGeneral.cshtml"
       Write(Html.EditorFor(m => m.ForceUseSolverLicense, "BoolField", new { LabelName = Resources.Localization.RequireSolverLicence }));

#line default
#line hidden
                #nullable disable
                WriteLiteral("\r\n        </div>\r\n\r\n");
#nullable restore
#line 73 "/Views/Section/_EditGeneral.cshtml"
         // The section-shortcut checkbox is offered only while creating a section; once
         // iHdSectionId is set, this block is skipped.
         if (Model.iHdSectionId == 0)
        {

#line default
#line hidden
#nullable disable
                WriteLiteral(@"            <div class=""row admin-row form-group checkbox"">

                ");
#nullable restore
#line 76 "/Views/Section/_EditGeneral.cshtml"
           // HasOnclick and the aLabelName of SectionShortcut are passed to the template for the
           // checkbox's click handling and label.
           Write(Html.EditorFor(m => m.SectionShortcutCheckbox, "Boolfield", new { HasOnclick = true, LabelName = Resources.Localization.SectionShortcut, aLabelName = "SectionShortcut", styleLabel = "", iClassName = "checkbox" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n\r\n            </div>\r\n");
#nullable restore
#line 79 "/Views/Section/_EditGeneral.cshtml"
        }

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n        <div class=\"row admin-row form-group required-field sectionShortcutInput\"");
                // Single-value style attribute filled from targetSectionInputStyle, so the block's
                // visibility follows the condition computed at the top of ExecuteAsync.
                BeginWriteAttribute("style", " style=\"", 3996, "\"", 4028, 1);
#nullable restore
#line 81 "/Views/Section/_EditGeneral.cshtml"
WriteAttributeValue("", 4004, targetSectionInputStyle, 4004, 24, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\r\n            <div class=\"no-col-padding form-col\">\r\n");
#nullable restore
#line 83 "/Views/Section/_EditGeneral.cshtml"
                 // Same test as for targetSectionInputStyle, so the label appears only when the
                 // block around it is visible from the start.
                 if (Model.iHdSectionId > 0 && Model.UseTargetSection)
                {
                    
#line default
#line hidden
#nullable disable
#nullable restore
#line 85 "/Views/Section/_EditGeneral.cshtml"
               Write(Html.LabelFor(m => m.TargetHdSectionId, Resources.Localization.SectionShortcut));

#line default
#line hidden
#nullable disable
#nullable restore
#line 85 "/Views/Section/_EditGeneral.cshtml"
                                                                                                 
                }

#line default
#line hidden
#nullable disable
                WriteLiteral("                <div>\r\n                    <div class=\"suggestbox-with-tree-position\">\r\n                        ");
#nullable restore
#line 89 "/Views/Section/_EditGeneral.cshtml"
                   // Target-section suggest box using the Section template. Suggestions come from
                   // the SuggestAllSections action on Section, and the data passes the current
                   // section id, single selection, folders only and no clear button.
                   Write(Html.EditorFor(m => m.TargetHdSectionId, "Section", new { urlAction = Url.DefaultAction("SuggestAllSections", "Section"), data = new { sectionId = Model.iHdSectionId, isMultiSelect = false, allowOnlyFolders = true, ClearBtn = false }, AdditionalProperties = "autofocus" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                        ");
#nullable restore
#line 90 "/Views/Section/_EditGeneral.cshtml"
                   // Shows validation errors for TargetHdSectionId directly under the picker.
                   Write(Html.ValidationMessageFor(m => m.TargetHdSectionId));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    </div>\r\n                    <button tabindex=\"1\" type=\"button\" class=\"btn btn-default btn-double-size floatRight no-top-margin-important\"");
                // Starts a value attribute with no values; EndWriteAttribute then closes it, so
                // the button is written with an empty value.
                BeginWriteAttribute("value", " value=\"", 5127, "\"", 5135, 0);
                EndWriteAttribute();
                // The button's onclick calls selectSectionFromTree and passes the
                // TargetHdSectionId field name, so the tree selection is linked to the same
                // property as the suggest box.
                WriteLiteral("\r\n                            onclick=\"selectSectionFromTree(\'TargetHdSectionId\', false, true, false, true);\">\r\n                        ...\r\n                    </button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
            }
            );
            // The tag helper is created only after the child-content delegate is registered,
            // because the context has to exist before the helper is added to it.
            __Mimerex_WebApp_TagHelpers_FormSection = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.FormSection>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_FormSection);
            // The title is rendered into a buffer from the localized General string and then
            // assigned as a plain string to Title.
            BeginWriteTagHelperAttribute();
            WriteLiteral(Resources.Localization.General);
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Mimerex_WebApp_TagHelpers_FormSection.Title = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("title", __Mimerex_WebApp_TagHelpers_FormSection.Title, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Expandable is recorded as a minimized attribute (no value), while Expanded is
            // recorded with a quoted value; both are true here.
            __Mimerex_WebApp_TagHelpers_FormSection.Expandable = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("expandable", __Mimerex_WebApp_TagHelpers_FormSection.Expandable, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_FormSection.Expanded = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("expanded", __Mimerex_WebApp_TagHelpers_FormSection.Expanded, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Runs every tag helper in the context, which can change the output's tag, attributes
            // or content.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the tag helper left the content untouched, the child-content delegate is run here
            // so the form body still appears inside the element.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished element; End then pops this scope so the previous context is
            // current again.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// Properties marked RazorInject are set by the view activator before ExecuteAsync runs;
        /// default! only marks them as non-null until then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
        /// <summary>
        /// The URL helper that supplies the SuggestAllSections address for the target-section
        /// suggest box.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
        /// <summary>
        /// Html is typed to SectionEditModel, which is why the EditorFor, LabelFor, HiddenFor and
        /// DropDownListFor calls can take lambdas over that model's properties.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SectionEditModel> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
