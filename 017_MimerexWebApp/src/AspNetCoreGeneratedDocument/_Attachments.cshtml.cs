/*
 * Renders the attachments tab of an object's detail view. The page first shows the model's grid in
 * detail mode without a footer. It then adds a hidden upload control through the _AsyncLinkButton
 * partial and an inline script that wires the grid to actions on the Object controller. The
 * partial's ViewData names tabDetailHelper.addFile as its after-upload callback, and that global
 * is created at the end of the script. Adding a file, adding a link and removing attachments all
 * refresh the grid. Values from the model are written into the script, so they must form valid
 * JavaScript once rendered.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Object_Detail__Attachments), @"mvc.1.0.view", @"/Views/AM/Object/Detail/_Attachments.cshtml")]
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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"782b4ae64fd0f6bc2c9746d71eb0c56ecc4da28f861f16c2742a5737c4c32f9f", @"/Views/AM/Object/Detail/_Attachments.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/AM/Object/Detail/_Attachments.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_AM_Object_Detail__Attachments : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailAttachmentsTabModel>
    {
        /// <summary>
        /// Holds the partial name. It is used both to set PartialTagHelper.Name and to record the
        /// attribute on the execution context.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_AsyncLinkButton", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Holds the context of the tag currently being processed. Begin replaces it and End
        /// restores the enclosing one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The scope manager is created on first access and bound to this page's
                // writing-scope callbacks. A tag helper is then reached only after the page's own
                // members are ready.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
            // isDetail and hideFooter are passed to the Grid display template. The script below
            // finds this grid through the model's SafeName and SafeNameForId.
            Write(Html.DisplayFor(m => m.Grid, "Grid", new {
                                                                                                    isDetail = true,
                                                                                                    hideFooter = true
                                                                                                }));
            WriteLiteral("\r\n\r\n<div>\r\n");
            WriteLiteral("    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "782b4ae64fd0f6bc2c9746d71eb0c56ecc4da28f861f16c2742a5737c4c32f9f4817", async() => {
            }
            );
            // The tag helper instance comes from the page's activator, and it must be added to the
            // context before it runs.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The new dictionary starts from the page's ViewData and adds the upload settings.
            // addFile below reads data('uniqueid') from the element with id
            // upload-objectAttachment, so the "id" and "uniqueId" entries here must stay
            // consistent with that script.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData) { 
                { "id", "upload-objectAttachment" },
                { "class", "hide" },
                { "uniqueId", Model.Attachments.UniqueUploadId },
                { "showlinks", false },
                { "saveOnUpload", true },
                { "customCallbackAfterUpload", "tabDetailHelper.addFile" },
            }
            ;
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // If no tag helper has replaced the output content, the child content is rendered
            // instead. Here that content is empty because the tag is self-closing. End must follow
            // Write so that the scope stack stays balanced.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n</div>\r\n<script language=\"javascript\">\r\n    var gridS;\r\n\r\n    function ObjectAttachmentsTabDetailHelper() {\r\n        this.gridSelector = \'#\'+escapeJQuerySelector(\'");
            // SafeName is escaped for jQuery on the client before a '#' prefix turns it into an id
            // selector.
            Write(Model.Grid.SafeName);
            WriteLiteral("\');\r\n        this.gridS = new GridSettings($(this.gridSelector), $(\'#");
            Write(Model.Grid.SafeNameForId);
            // The command handler builds its request from values written here. ParentObjectId is
            // compared as a string: a null or empty value renders as '' == '' and becomes null,
            // while 42 renders as '42'.
            WriteLiteral("_compact_table_body\'));\r\n        gridS = this.gridS;\r\n        var self = this;\r\n\r\n        this.commandHandler = new MimerexCommandHandler({\r\n            $grid: this.gridS.$grid,\r\n            isDetail: true,\r\n            getCommandType: function (selectedRows) {\r\n                var selectedJson = {\r\n                    ClassIds: [");
            Write(Model.Info.ClassId);
            WriteLiteral("],\r\n                    ObjectIds: [");
            Write(Model.Info.ObjectId);
            WriteLiteral("],\r\n                    ParentObjectId: \'");
            Write(Model.Info.ParentObjectId);
            WriteLiteral("\' == \'\' ? null : \'");
            Write(Model.Info.ParentObjectId);
            WriteLiteral("\',\r\n                    IsOnNewPage: !$(\'.detail\').is(\":visible\"),\r\n                    AnySelection: selectedRows.some(function(v) { return v.rowData.SourceId !== ");
            // The Archive source is written as its integer value. AnySelection is true when at
            // least one selected row has a different SourceId, so a selection made up only of
            // Archive rows gives false.
            Write((int)Mimerex.WebApp.Models.DMS.EDocumentSource.Archive);
            WriteLiteral("; }),\r\n                    HasObjectChangePermission: ");
            // C# bool.ToString gives "True" or "False", which are not JavaScript literals.
            // Lowercasing turns them into true and false.
            Write(Model.HasObjectChangePermission.ToString().ToLower());
            WriteLiteral(",\r\n                    HasAnyDocumentFolderChangePermission: ");
            Write(Model.HasAnyDocumentFolderChangePermission.ToString().ToLower());
            // refreshGrid reloads the whole page when no grid settings exist. addFile is the
            // upload callback: it posts the object id and the upload's unique id to
            // Object/AddFile, then refreshes the grid.
            WriteLiteral(",\r\n                };\r\n                return { type: 2015, param1: JSON.stringify(selectedJson), param2: null };\r\n            }\r\n        });\r\n    };\r\n\r\n    ObjectAttachmentsTabDetailHelper.prototype = {\r\n        refreshGrid: function () {\r\n            var self = this;\r\n            if (self.gridS == null) {\r\n                location.reload();\r\n            } else {\r\n                self.gridS.$grid.alvaogrid(\'refresh\');\r\n            }\r\n        },\r\n        addFile: function () {\r\n            var self = this;\r\n            $.post(CreateUrl(AppBase + \'Object/AddFile\'), { id: ");
            Write(Model.Info.ObjectId);
            WriteLiteral(", uniqueId: $(\'#upload-objectAttachment\').data(\'uniqueid\') }, function (data) {\r\n                self.gridS.$grid.alvaogrid(\'refresh\');\r\n            });\r\n        },\r\n        addLink: function () {\r\n            var self = this;\r\n            ShowModalWindow(CreateUrl(AppBase + \'Object/AddLink/\'), { id: ");
            Write(Model.Info.ObjectId);
            // removeAttachment posts only after the user picks the destructive button. It sends
            // the DocumentId of each selected row, then refreshes the grid.
            WriteLiteral(" });\r\n        },\r\n        removeAttachment: function () {\r\n            var self = this;\r\n            ShowModalDialog([\r\n                DialogButtonFactory.Destructive({ text: Localization[\'Remove2\'] }),\r\n                DialogButtonFactory.CancelDestructive()\r\n            ], Localization.AreYouSureYouWantToRemoveOrUnlink, Localization.Warning, function (result) {\r\n                if (result === DialogButtons.Destructive) {\r\n                    $.post(CreateUrl(AppBase + \'Object/RemoveAttachment\'), { objectId: ");
            Write(Model.Info.ObjectId);
            // If jQuery is not defined yet, setup waits for window.onload. objectCommands is
            // attached only when no .objectsContent element exists on the page.
            WriteLiteral(", attachmentIds: self.gridS.GetSelectedProperties(\"DocumentId\") }, function (data) {\r\n                        self.gridS.$grid.alvaogrid(\'refresh\');\r\n                    });\r\n                }\r\n            });\r\n        },\r\n    }\r\n\r\n    var tabDetailHelper;\r\n    var objectCommands;\r\n\r\n    if (\"undefined\" === typeof $) {\r\n        window.onload = function () {\r\n            tabDetailHelper = new ObjectAttachmentsTabDetailHelper();\r\n            if ($(\'.objectsContent\').length < 1) {\r\n                objectCommands = $(\'.item-detail__detail\').objectCommands();\r\n            }\r\n        };\r\n    } else {\r\n        tabDetailHelper = new ObjectAttachmentsTabDetailHelper();\r\n        if ($(\'.objectsContent\').length < 1) {\r\n            objectCommands = $(\'.item-detail__detail\').objectCommands();\r\n        }\r\n    }\r\n</script>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The view activator sets these RazorInject properties before ExecuteAsync runs. Html
        /// renders the grid above.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailAttachmentsTabModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
