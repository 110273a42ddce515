/*
 * Renders a print preview page for a PrintObjectPreviewViewModel: a dismissible info bar, the
 * model's HTML shown in an iframe through srcdoc, a hidden Html field and a "scripts" section of
 * client code. ExecuteAsync first sets page values on ViewBag and computes two flags,
 * needProcessing and signingWithElectronicPen, which are written into the script as literal true
 * or false. In the browser, clicking a signature block inside the iframe opens a signature window,
 * and SavePrintPreview posts the model's fields to Print/GeneratePdf. The response then either
 * downloads a stored file, shows the returned PDF inline or moves on to a success page. If no
 * document was processed, leaving the page prompts the user and posts an invalidated request, and
 * the grid in the opener window is refreshed.
 */
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Print_PrintPreview), @"mvc.1.0.view", @"/Views/AM/Print/PrintPreview.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Mimerex.WebApp.Infrastructure;
    
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"7c82176e4549ef5239c9b99c751096ac3851e6596762ac12dd3f37aeaa6f27ba", @"/Views/AM/Print/PrintPreview.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/AM/Print/PrintPreview.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_AM_Print_PrintPreview : 
        global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<global::Mimerex.WebApp.ViewModels.PrintObjectPreviewViewModel>
    {
        /// <summary>
        /// A single shared type="text/javascript" attribute, applied to the script tag helper each
        /// time the scripts section renders.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private TagHelperExecutionContext __tagHelperExecutionContext;
        private TagHelperRunner __tagHelperRunner = new TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use so that every Begin and End in the same render shares one manager,
        /// which buffers each tag helper's child content through the page's writing scopes.
        /// </summary>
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
        /// <summary>
        /// Reassigned on each render, just before its execution context is run.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page strictly top to bottom. The ViewBag values and the two flags must be
        /// computed before the scripts section lambda, which captures them and runs later.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line 2 "..\..\Views\AM\Print\PrintPreview.cshtml"
  
    ViewBag.Title = Mimerex.WebApp.Resources.Localization.Preview + " - " + Model.Name;
    ViewBag.NoSearch = true;
    ViewBag.ShowNavBar = false;
    ViewBag.ShowNavigation = false;
    ViewBag.PageContentClass = "layout__surface-expand";
    // True only when a new document is requested and the template is one of the three listed
    // types. For example, GenerateNewDocument true with InventoryAudit gives true, so the script
    // starts with documentWasProcessed false and an unload will post an invalidated request. With
    // GenerateNewDocument false it is false whatever the template.
    var needProcessing = Model.GenerateNewDocument
                    && (Model.PrintTemplateType == Mimerex.API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.ElectronicHandoverForms
                    || Model.PrintTemplateType == Mimerex.API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.InventoryAudit
                    || Model.PrintTemplateType == Mimerex.API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.Accounting);

    // Needs all three conditions at once: the OwnRequest confirm type, one of the same three
    // templates, and at least one of the three activation flags. When true, saving is blocked
    // while unsigned signature buttons remain, and the iframe's live HTML is posted instead of the
    // hidden field's copy.
    var signingWithElectronicPen = Model.TransferConfirmType == Mimerex.API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.OwnRequest
                                    && (Model.PrintTemplateType == Mimerex.API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.ElectronicHandoverForms
                                    || Model.PrintTemplateType == Mimerex.API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.InventoryAudit
                                    || Model.PrintTemplateType == Mimerex.API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.Accounting)
                                    && (Mimerex.WebApp.Infrastructure.ActivationHelper.IsElectronicHandoverFormsActivated
                                    || Mimerex.WebApp.Infrastructure.ActivationHelper.IsAMAutopilotActivated || Mimerex.WebApp.Infrastructure.ActivationHelper.IsInventoryAuditsActivated);

#line default
#line hidden
#nullable disable
            // The icon class is built by appending the icon name written next to the fixed prefix.
            WriteLiteral("\r\n<fluent-message-bar intent=\"info\" class=\"preview-bar\">\r\n\t<div slot=\"icon\" class=\"fluent-message-bar__icon--info\">\r\n\t\t<div class=\"icon-ic_fluent_");
#nullable restore
#line 29 "..\..\Views\AM\Print\PrintPreview.cshtml"
                               Write("info_20_regular");

#line default
#line hidden
#nullable disable
            WriteLiteral("\"></div>\r\n\t</div>\r\n\t");
            // Opens a scope for the mimerex-text tag helper. The lambda holding the localized text
            // runs only when the helper's content is requested, not at this point.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "7c82176e4549ef5239c9b99c751096ac3851e6596762ac12dd3f37aeaa6f27ba6778", async() => {
                WriteLiteral("\r\n\t\t");
#nullable restore
#line 32 "..\..\Views\AM\Print\PrintPreview.cshtml"
  Write(Mimerex.WebApp.Resources.Localization.OnlyPreview);

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n\t");
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            // The intent is both set on the helper and recorded as an attribute, so it is visible
            // in the execution context's attribute list.
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.normal;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When the helper has not set its own content, the body lambda runs here to supply it.
            // End must follow so the outer context is restored before more markup is written.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n\t<div slot=\"actions\" title=\"");
#nullable restore
#line 34 "..\..\Views\AM\Print\PrintPreview.cshtml"
                           Write(Mimerex.WebApp.Resources.Localization.Close);

#line default
#line hidden
#nullable disable
            // The inline handler removes the nearest fluent-message-bar element, so the bar is
            // dismissed only on the client and does not come back until the page is reloaded.
            WriteLiteral("\" onclick=\"this.closest(\'fluent-message-bar\').remove()\" class=\"icon-ic_fluent_");
#nullable restore
#line 34 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                                                                                                                                Write("dismiss_20_regular");

#line default
#line hidden
#nullable disable
            WriteLiteral(" preview-close\"></div>\r\n</fluent-message-bar>\r\n\r\n<mimerex-card size=\"large\">\r\n    <iframe id=\"print-iframe\" srcdoc=\'");
#nullable restore
#line 38 "..\..\Views\AM\Print\PrintPreview.cshtml"
                               // Write HTML-encodes the value, so quotes and markup become
                               // entities inside the single-quoted srcdoc attribute. The browser
                               // decodes them back and renders the HTML as a separate document
                               // inside the iframe.
                               Write(Model.Html);

#line default
#line hidden
#nullable disable
            WriteLiteral("\' class=\"print-preview__iframe\"></iframe>\r\n</mimerex-card>\r\n\r\n");
#nullable restore
#line 41 "..\..\Views\AM\Print\PrintPreview.cshtml"
// Emits a hidden input with id and name "Html" holding the same HTML. The script reads it with
// $('#Html').val() when electronic pen signing is off.
Write(Html.HiddenFor(m => m.Html));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            // The section body runs only when the section is rendered. It can still use
            // needProcessing and signingWithElectronicPen because the lambda captures them.
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "7c82176e4549ef5239c9b99c751096ac3851e6596762ac12dd3f37aeaa6f27ba10384", async() => {
                    // C# writes booleans as "True" or "False", so ToLower turns them into
                    // JavaScript literals. needProcessing true gives documentWasProcessed =
                    // !(true), which is false.
                    WriteLiteral("\r\n\r\n        var documentWasProcessed = !(");
#nullable restore
#line 49 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                                Write(needProcessing.ToString().ToLower());

#line default
#line hidden
#nullable disable
                    // Once the window has loaded, the iframe's document root is wrapped. Clicks on
                    // signature blocks are delegated from it, and each clicked target is marked
                    // with opennedSignatureWindow before the signature modal opens. The
                    // mimerexModalClose listener removes that mark.
                    WriteLiteral(@");
        var documentIsProcessing = false;
        var $iframe = $();
        $(window).on('load', function () {
            $iframe = $(document.getElementById('print-iframe').contentWindow.document.documentElement);
            $iframe.on('click', '.print-signature__signature', function (e) {
                $(e.target).addClass('opennedSignatureWindow');
                ShowModalWindow(CreateUrl(AppBase + 'Print/Signature/'));
            });
        });

        function SavePrintPreview() {
            if (");
#nullable restore
#line 61 "..\..\Views\AM\Print\PrintPreview.cshtml"
          // With pen signing on, any .print-signature__signature__button still left in the iframe
          // counts as an unsigned block. A warning is shown and nothing is posted.
          Write(signingWithElectronicPen.ToString().ToLower());

#line default
#line hidden
#nullable disable
                    WriteLiteral(" && $iframe.find(\".print-signature__signature__button\").length > 0) {\r\n                ShowModalDialog([DialogButtonFactory.Confirm()], Localization.TransferProtocolCouldntBeenGeneratedBecauseItIsNotSigned, Localization[\'Warning\']);\r\n                return;\r\n            }\r\n\r\n            ShowModalWindow(\'");
#nullable restore
#line 66 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                                                                       // The loading-screen action URL is resolved on the
                                                                                       // server. GenerateDocument is then deferred by one
                                                                                       // millisecond through setTimeout, which lets the
                                                                                       // modal open before the request starts.
                                                                                       Write(Url.DefaultAction("GeneratePdfLoadingScreen", "Print"));

#line default
#line hidden
#nullable disable
                    // documentIsProcessing is set to true and never reset in this script, so at
                    // most one POST is made per page. A save followed by an unload therefore does
                    // not post twice. Signature buttons are stripped before any HTML is captured.
                    WriteLiteral(@"', null, function () { }, null, null, null, 'alert');

            setTimeout(function () { GenerateDocument(false); }, 1);
        };

        function SetDocumentProcessed() {
            documentWasProcessed = true;
        };

        function GenerateDocument(invalidated) {
            if (!documentIsProcessing) {
                documentIsProcessing = true;
                $iframe.find("".print-signature__signature__button"").replaceWith("""");

                var model = {
                    IssuedDate: '");
#nullable restore
#line 81 "..\..\Views\AM\Print\PrintPreview.cshtml"
                            // The "o" format gives an ISO 8601 round-trip timestamp, including
                            // fractional seconds and the offset, and it is placed inside quotes.
                            Write(Html.Raw(Model.XmlInfo.IssuedDate.ToString("o")));

#line default
#line hidden
#nullable disable
                    WriteLiteral("\',\r\n                    DocumentNumber: \'");
#nullable restore
#line 82 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                Write(Model.XmlInfo.DocumentNumber);

#line default
#line hidden
#nullable disable
                    WriteLiteral("\',\r\n                    Text: ");
#nullable restore
#line 83 "..\..\Views\AM\Print\PrintPreview.cshtml"
                     // The Text value goes through JsonHelper.Encode and is written raw with no
                     // surrounding quotes, so the encoded output itself has to form the JavaScript
                     // value.
                     Write(Html.Raw(Mimerex.WebApp.Infrastructure.JsonHelper.Encode(Model.XmlInfo.Text)));

#line default
#line hidden
#nullable disable
                    WriteLiteral(",\r\n                    SourceObjectId: ");
#nullable restore
#line 84 "..\..\Views\AM\Print\PrintPreview.cshtml"
                               // The object ids are written without quotes, so they are numeric in
                               // the posted data.
                               Write(Model.SourceObjectId);

#line default
#line hidden
#nullable disable
                    WriteLiteral(",\r\n                    DestinationObjectId: ");
#nullable restore
#line 85 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                    Write(Model.DestinationObjectId);

#line default
#line hidden
#nullable disable
                    WriteLiteral(",\r\n                    ObjectIds: \'");
#nullable restore
#line 86 "..\..\Views\AM\Print\PrintPreview.cshtml"
                           Write(Model.ObjectIds);

#line default
#line hidden
#nullable disable
                    WriteLiteral("\',\r\n                    DocumentFolderId: ");
#nullable restore
#line 87 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                 Write(Model.DocumentFolderId);

#line default
#line hidden
#nullable disable
                    WriteLiteral(",\r\n                    GenerateNewDocument: \'");
#nullable restore
#line 88 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                       // This is the C# boolean text, "True" or "False", sent as a
                                       // string and not lowercased.
                                       Write(Model.GenerateNewDocument);

#line default
#line hidden
#nullable disable
                    WriteLiteral("\',\r\n                    TransferConfirmType: ");
#nullable restore
#line 89 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                    // The enum is cast to int here, so the success handler's check
                                    // model.TransferConfirmType == 1 compares numbers.
                                    Write((int)Model.TransferConfirmType);

#line default
#line hidden
#nullable disable
                    WriteLiteral(",\r\n                    Invalidated: invalidated,\r\n                    Html: ");
#nullable restore
#line 91 "..\..\Views\AM\Print\PrintPreview.cshtml"
                     // With pen signing on, the iframe's current HTML is posted, which includes
                     // the signatures but not the removed buttons. Otherwise the unmodified copy
                     // from the hidden field is used.
                     Write(signingWithElectronicPen.ToString().ToLower());

#line default
#line hidden
#nullable disable
                    WriteLiteral(" ? $iframe.html() : $(\'#Html\').val(),\r\n                    PrintTemplateType: \'");
#nullable restore
#line 92 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                   Write(Model.PrintTemplateType);

#line default
#line hidden
#nullable disable
                    WriteLiteral("\',\r\n                    HandingOverUserName: ");
#nullable restore
#line 93 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                    Write(Html.Raw(Mimerex.WebApp.Infrastructure.JsonHelper.Encode(Model.HandingOverUser.Name)));

#line default
#line hidden
#nullable disable
                    WriteLiteral(",\r\n                    RecipientUserName: ");
#nullable restore
#line 94 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                Write(Html.Raw(Mimerex.WebApp.Infrastructure.JsonHelper.Encode(Model.RecipientUser.Name)));

#line default
#line hidden
#nullable disable
                    WriteLiteral(",\r\n                    PageSettings: ");
#nullable restore
#line 95 "..\..\Views\AM\Print\PrintPreview.cshtml"
                              // System.Text.Json output is written raw, so it becomes a JavaScript
                              // object literal. A null model value becomes null.
                              Write(Html.Raw(System.Text.Json.JsonSerializer.Serialize(Model.PageSettings)));

#line default
#line hidden
#nullable disable
                    WriteLiteral(",\r\n                    OverwriteLabels: ");
#nullable restore
#line 96 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                 Write(Html.Raw(System.Text.Json.JsonSerializer.Serialize(@Model.OverwriteLabels)));

#line default
#line hidden
#nullable disable
                    WriteLiteral(",\r\n                    PrintTemplateId: ");
#nullable restore
#line 97 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                 Write(Html.Raw(System.Text.Json.JsonSerializer.Serialize(@Model.PrintTemplateId)));

#line default
#line hidden
#nullable disable
                    // On success, SetDocumentProcessed runs first so the unload handler will not
                    // post again, and the opener's grid is refreshed. Three outcomes follow.
                    // Confirm type 1 with a nonzero generatedDocumentId navigates to GetFile. An
                    // id of 0 with fileStreamData shows the PDF inline. Any other response
                    // navigates to PrintSuccessful.
                    WriteLiteral(@",
                };

                $.ajax({
                    type: 'POST',
                    url: AppBase + ""Print/GeneratePdf"",
                    data: model,
                    success: function (data) {
                        SetDocumentProcessed();
                        RefreshGrid();
                        if (model.TransferConfirmType == 1 && data.generatedDocumentId != 0) {
                            window.location.href = CreateUrl(AppBase + ""Print/GetFile/"", { 'documentId': data.generatedDocumentId }, false);
                        }
                        else if (data.generatedDocumentId == 0 && data.fileStreamData != null) {
                            var url = getFileUrl(data.fileStreamData);
                            var pdfPreviewIframe = document.createElement('iframe');
                            pdfPreviewIframe.src = url;
                            pdfPreviewIframe.style.width = ""100%"";
                            pdfPreviewIframe.style.height = ""100");
                    // The inline PDF iframe replaces .page-body, the command bar is hidden and the
                    // loading modal is closed. The blob URL is revoked after 300000 ms, which is
                    // five minutes, and stays usable until then.
                    WriteLiteral("%\"\r\n                            document.querySelector(\".layout_body_content\").replaceChild(pdfPreviewIframe, document.querySelector(\'.page-body\'));\r\n\r\n                            $(\".layout_body_content_commandbar\").hide();\r\n                            closeModalDialog(\'.modal-dialog__content\');\r\n\r\n                            setTimeout(() => {\r\n                                window.URL.revokeObjectURL(url);\r\n                            }, 300000);\r\n                        }\r\n                        else {\r\n                            window.location.href = CreateUrl(AppBase + \"Print/PrintSuccessful/\",\r\n                                { \'transferConfirmType\': \'");
#nullable restore
#line 136 "..\..\Views\AM\Print\PrintPreview.cshtml"
                                                   // Here the enum is written by its name, unlike the
                                                   // numeric value sent in the model.
                                                   Write(Model.TransferConfirmType);

#line default
#line hidden
#nullable disable
                    // beforeunload asks for confirmation only while nothing has been processed.
                    // unload then posts with Invalidated set to true. RefreshGrid prefers the
                    // opener's refreshGrid function, falls back to refreshing its grid directly,
                    // and then reloads any detail widget it finds.
                    WriteLiteral("\', \'messageSent\': data.messageSent }, false);\r\n                        }\r\n                    }\r\n                });\r\n            }\r\n        };\r\n\r\n        document.addEventListener(\'mimerexModalClose\', function () {\r\n            if ($iframe && $iframe.length) {\r\n                $iframe.find(\".opennedSignatureWindow\").removeClass(\'opennedSignatureWindow\');\r\n            }\r\n        });\r\n\r\n        window.addEventListener(\'beforeunload\', (event) => {\r\n            if (!documentWasProcessed) {\r\n                event.preventDefault();\r\n                event.returnValue = \'\';\r\n            }\r\n        });\r\n\r\n        window.addEventListener(\'unload\', function (e) {\r\n            if (!documentWasProcessed) {\r\n                GenerateDocument(true);\r\n            }\r\n            RefreshGrid();\r\n        });\r\n\r\n        function RefreshGrid() {\r\n            if (window.opener && window.opener.tabDetailHelper) {\r\n                if (typeof window.opener.tabDetailHelper.refreshGrid === \'function\') {\r\n                    window.opener.tabDetailHelper.refreshGrid();\r\n                } else if (window.opener.tabDetailHelper.gridSettings && window.opener.tabDetailHelper.gridSettings.$grid) {\r\n                    window.opener.tabDetailHelper.gridSettings.$grid.alvaogrid(\'refresh\');\r\n                }\r\n            }\r\n\r\n            var detailWidget = window.opener ? window.opener.$(\'.layout_body_detail\').data(\'detail\') : null;\r\n                if (detailWidget && typeof detailWidget.reload === \'function\') {\r\n                detailWidget.reload();\r\n            }\r\n        }\r\n\r\n        function getFileUrl(data) {\r\n");
                    // atob turns the base64 text into a binary string whose character codes are
                    // each between 0 and 255. Each code is copied into a byte array of the same
                    // length, so a 3-character string gives 3 bytes. The bytes are wrapped in a
                    // PDF Blob and exposed as an object URL.
                    WriteLiteral(@"            var binaryData = atob(data);
            const byteArray = new Uint8Array(binaryData.length);
            for (let i = 0; i < binaryData.length; i++) {
                byteArray[i] = binaryData.charCodeAt(i);
            }
            var docBlob = new Blob([byteArray], { type: 'application/pdf' });
            return window.URL.createObjectURL(docBlob);
        }
    ");
                }
                );
                // Wraps the client code in a script tag helper whose type comes from the shared
                // static attribute.
                __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                // As with the message bar helper, the buffered script body is used as content
                // unless the helper replaced it, and End closes the scope.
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
        }
        #pragma warning restore 1998
        /// <summary>
        /// The properties marked for injection are filled in when the page is activated. Url
        /// resolves the loading-screen action, and Html supplies HiddenFor and Raw.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<global::Mimerex.WebApp.ViewModels.PrintObjectPreviewViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
