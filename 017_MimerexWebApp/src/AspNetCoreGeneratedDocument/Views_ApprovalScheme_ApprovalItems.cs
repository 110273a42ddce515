/*
 * Renders the admin page that lists the items of one approval scheme. It picks the admin-forms
 * layout, builds the title from the model name, and shows that title only when the page is not a
 * popup. It then shows the item grid in edit mode, with the scheme id passed in view data, and
 * stores the popup flag in a hidden field. Its "scripts" section writes a client-side helper that
 * tracks highlighted grid rows, decides whether edit and up/down moves are allowed, and posts add,
 * edit, move and delete requests to ApprovalScheme actions, refreshing the grid afterwards. Server
 * values (the scheme id, action URLs and the grid's element name) are written into the script text
 * while the page renders.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_ApprovalScheme_ApprovalItems), @"mvc.1.0.view", @"/Views/ApprovalScheme/ApprovalItems.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using System.Runtime.CompilerServices;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Mimerex.WebApp;
    using Mimerex.WebApp.TagHelpers;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.Views;
    using Mimerex.WebApp.Models.ApprovalSchemes;
    using Microsoft.AspNetCore.Http;
    
    #line (1,2)-(45,1) 77 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    using System.Runtime.CompilerServices;
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 78 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc;
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 79 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 81 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Razor.Hosting;
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 82 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp;
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 83 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.TagHelpers;
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 84 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Infrastructure;
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 85 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Models;
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 86 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Resources;
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 87 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Views;
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 88 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 89 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 90 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 91 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Models.ApprovalSchemes;
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 92 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 93 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 94 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 97 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 98 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 99 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 100 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line (1,2)-(45,1) 158 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    // The SHA-256 checksums identify the content of the view file and the imports file that this
    // class corresponds to.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"2eab1b8204e088741294da8c2d3311d17d7874c1097752c288f856221b26d640", @"/Views/ApprovalScheme/ApprovalItems.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/ApprovalScheme/ApprovalItems.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_ApprovalScheme_ApprovalItems : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.ApprovalSchemes.ApprovalItemsModel>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page in document order, because output goes to a single stream. Markup
        /// written out of sequence would nest wrongly or land outside the wrapper div.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (4,1)-(6,3) 5 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"

    // The title joins the model name and a localized label, so a scheme named "Purchases" gets
    // "Purchases - " followed by the label's text.
    Layout = "~/Views/Shared/_AdminForms.cshtml";
    ViewBag.Title = Model.Name + " - " + Localization.ApprovalItems;

#line default
#line hidden
#nullable disable
#nullable restore
#line (9,45)-(9,71) 7 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// A ViewBag value, when set, wins even if it is false, and it must convert to bool. Only when it
// is absent is the request parameter "Popup" compared to the text "True".
bool isPopup = ViewBag.isPopup != null ? ViewBag.isPopup : Context.GetParam("Popup") == "True";

#line default
#line hidden
#nullable disable
            // Opens the wrapper div. It is closed after the conditional title block, so both popup
            // and non-popup pages get the same container.
            WriteLiteral("\r\n<div class=\"col-md-12 no-col-padding form-col admin-form\">\r\n");
#nullable restore
#line (11,6)-(41,11) 7 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
    
    // In popup mode the whole title block, including its tag helper, is skipped.
    if (!isPopup)
    {

#line default
#line hidden
#nullable disable
            // The title is wrapped in the mimerex-text tag helper. Begin pushes a new execution
            // context whose child content is the delegate below.
            WriteLiteral("        <div class=\"page__title\">\r\n            ");
#nullable restore
#line (15,13)-(15,62) 2 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
            // The mimerex-text tag helper wraps the title; its child content is the ViewBag.Title
            // written just below.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "2eab1b8204e088741294da8c2d3311d17d7874c1097752c288f856221b26d6405141", async() => {
#nullable restore
#line (15,44)-(15,59) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// The delegate runs only when the helper or the default path asks for child content, so the title
// text is written lazily.
Write(ViewBag.Title);

#line default
#line hidden
#nullable disable
            }
            );
            // A fresh Text helper is created on each render and registered with the current
            // context, so no state carries over between requests.
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
#nullable restore
#line (15,13)-(15,62) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// Intent is set before RunAsync so the helper sees pageTitle while it processes.
__Mimerex_WebApp_TagHelpers_Text.Intent = Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;

#line default
#line hidden
#nullable disable
            // Records the same value as an HTML-style attribute, so the context's attribute list
            // matches the property that was set.
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Runs every helper registered on the context, which here is only the Text helper,
            // filling in its output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When the helper has left the content untouched, the title text from the child
            // delegate becomes the content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // The helper's output, tag plus content, is written at this exact point in the page.
            Write(__tagHelperExecutionContext.Output);
            // End pops the context pushed by Begin. The pair must stay balanced, or later helpers
            // would run in the wrong scope.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line (17,10)-(39,5) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
        
    }

#line default
#line hidden
#nullable disable
            // Closes the wrapper div. The grid is rendered after it and sits outside the
            // container.
            WriteLiteral("</div>\r\n\r\n");
#nullable restore
#line (43,3)-(43,233) 13 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// Renders the grid through the "Grid" display template with extra view data: container, editMode,
// onlyForm, and a fresh ViewDataDictionary whose only entry is approvalSchemeId from Model.Grid.
// The script further down uses Model.ApprovalSchemeId instead.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { container = "handle", editMode = true, onlyForm = true, viewData = new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(new global::Microsoft.AspNetCore.Mvc.ModelBinding.EmptyModelMetadataProvider(), new global::Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary()) { { "approvalSchemeId", Model.Grid.ApprovalSchemeId } } }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (44,3)-(44,40) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// Because the expression is a local variable, the hidden field's name comes from the expression
// text and its value is the resolved popup flag.
Write(Html.HiddenFor(m => isPopup));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            // The layout decides where the "scripts" section appears, and this delegate runs when
            // the layout renders it, after the grid markup exists.
            DefineSection("scripts", async() => {
                // ApprovalItemHelper keeps the selection state. The constructor lists the fields,
                // and init then assigns them, which gives every instance the same starting values.
                WriteLiteral(@"
    <script language=""javascript"">
        function ApprovalItemHelper() {
            this.ShowEdit;
            this.ShowUpArrow;
            this.ShowDownArrow;
            this.SelectedCount;
            this.SelectedIds;
            this.SelectedOrder;
            this.ApprovalSchemeId = ");
#nullable restore
#line (61,36)-(61,59) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// The scheme id is written unquoted into the script, so the value must render as a valid
// JavaScript literal, such as a number.
Write(Model.ApprovalSchemeId);

#line default
#line hidden
#nullable disable
                // canBeMoved allows arrows only for a contiguous block of orders in row order.
                // Orders [2,3,4] with 5 rows show both arrows: the first is not 1 and the last is
                // not 5. Orders [1,3] show none, and so does an empty selection.
                // moveButtonsDisabled goes back to false only when the window event fires, which
                // blocks repeated move posts. setCommands sends the helper serialized as JSON with
                // a fixed numeric id; the prototype functions are left out of that JSON.
                WriteLiteral(@";
            this.moveButtonsDisabled;

            this.init();
        }

        ApprovalItemHelper.prototype = {
            init: function () {
                var self = this;
                self.initializeComponent();
                $(window).on('alvaocommandsloaded', function ()
                {
                    self.moveButtonsDisabled = false;
                });
            },
            initializeComponent: function ()
            {
                var self = this;
                self.ShowEdit = false;
                self.ShowUpArrow = false;
                self.ShowDownArrow = false;
                self.SelectedCount = 0;
                self.SelectedIds = [];
                self.SelectedOrder = [];
                self.moveButtonsDisabled = false;
            },
            setCount: function (count) {
                this.SelectedCount = count;
                this.ShowEdit = count === 1;
            },
            addItems: function () {
                var self = this;
                var rows = gridSettings.$grid.find("".highlight"");

                self.SelectedIds = [];
                self.SelectedOrder = [];
                var jsonData = null;
                $.each(rows, function (index, item) {
                    jsonData = $(item).data('row');
                    self.SelectedIds.push(jsonData.iApprovalSchemaItemId);
                    self.SelectedOrder.push(jsonData.iApprovalSchemaItemOrder);
                });

                approvalItemHelper.setCount(rows.length);
                self.canBeMoved();
            },
            canBeMoved: function () {
                var self = this;
                var temp = true;
                for (let i = 0; i < self.SelectedOrder.length - 1; i++) {
                    if (self.SelectedOrder[i] + 1 !== self.SelectedOrder[i + 1]) {
                        temp = false;
                    }
                }
                var totalCount = gridSettings.$grid.find('tbody').find('tr').length;
                var showArrows = temp && self.SelectedOrder.length !== 0
                self.ShowUpArrow = showArrows && $(self.SelectedOrder).get(0) !== 1;
                self.ShowDownArrow = showArrows && $(self.SelectedOrder).get(-1) !== totalCount;
            },
            setCommands: function () {
                var self = this;
                getNewCommands(1048, JSON.stringify(self), null, gridSettings.$grid);
            },
            addApprovalItem: function () {
                var self = this;
                ShowModalWindow('");
#nullable restore
#line (107,36)-(107,89) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// Adding opens the same edit action with item id 0 and the current scheme id, then refreshes the
// grid when the modal window closes.
Write(Url.DefaultAction("EditApprovalItem", "ApprovalScheme"));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"', { selectedApprovalItemId: 0, schemeId: self.ApprovalSchemeId }, function () {
                    self.refreshGrid();
                });
            },
            editApprovalItem: function () {
                var self = this;
                if (self.ShowEdit) {
                    ShowModalWindow('");
#nullable restore
#line (112,57)-(112,110) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// Editing is allowed only when ShowEdit is true, which setCount sets only when exactly one row is
// highlighted.
Write(Url.DefaultAction("EditApprovalItem", "ApprovalScheme"));

#line default
#line hidden
#nullable disable
                // SelectedIds[0] is the only selected id at this point, because ShowEdit
                // guaranteed a single selection.
                WriteLiteral(@"', { selectedApprovalItemId: self.SelectedIds[0], schemeId: self.ApprovalSchemeId }, function () {
                        self.refreshGrid();
                    });
                }
            },
            refreshGrid: function () {
                $('#");
#nullable restore
#line (116,21)-(116,40) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// The grid's element id comes from SafeName and is written into a jQuery selector string, so it
// must form a valid id selector.
Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                // On a non-mobile device with an opener window, the opener's approval scheme list
                // grid is refreshed if it exists; otherwise the whole opener page reloads.
                WriteLiteral(@"').alvaogrid('refresh');

				if(LAYOUT_GLOBAL.device.mobileDeviceOrOA == false && openerExists()){
					if (window.opener.$('#Hd-ApprovalSchemesListCtrl').length > 0) {
						window.opener.$('#Hd-ApprovalSchemesListCtrl').alvaogrid('refresh');
					}
					else {
						window.opener.location.reload();
					}
				}

            },
            moveItems: function (down) {
                var self = this;

                if (this.moveButtonsDisabled)
                    return;

                this.moveButtonsDisabled = true;

                $.post(""");
#nullable restore
#line (131,26)-(131,82) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// moveItems sets moveButtonsDisabled before posting, so a second click is ignored. The post
// callback does not clear the flag.
Write(Url.DefaultAction("MoveItems", "ApprovalScheme"));

#line default
#line hidden
#nullable disable
                // The ids are joined with ", ", so the server receives one comma-separated string
                // together with the down flag.
                WriteLiteral(@""", { down: down, ids: self.SelectedIds.join("", "") }, function (data) {
                    self.refreshGrid();
                });
            },
            deleteApprovalItems: function () {
                var self = this;

                $.post(""");
#nullable restore
#line (136,26)-(136,96) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// Before deleting, the page asks the server whether the selected items have history. Only a strict
// true answer picks the history warning text.
Write(Url.DefaultAction("ApprovalItemsHaveHistory", "ApprovalScheme"));

#line default
#line hidden
#nullable disable
                // The dialog offers a destructive button and a cancel button. Only the destructive
                // result continues to the delete post.
                WriteLiteral(@""", { ids: self.SelectedIds.join("", "") }, function (approvalItemResult) {
                    var text;
                    if (approvalItemResult === true)
                        text = Localization['DeleteApprovalItemsWithHistory'];
                    else
                        text = Localization['DeleteAllItems'];

                    ShowModalDialog([
                        DialogButtonFactory.Destructive(),
                        DialogButtonFactory.CancelDestructive()
                    ], text, Localization['Warning'], function (result) {
                        if (result === DialogButtons.Destructive) {
                            if (self.SelectedIds.length > 0)
                                $.post(""");
#nullable restore
#line (147,40)-(147,107) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// The delete is posted only when at least one id is selected, so an empty selection does nothing
// even after confirmation.
Write(Url.DefaultAction("DeleteApprovalSchemeItems", "ApprovalScheme"));

#line default
#line hidden
#nullable disable
                // Ids and orders go as two parallel comma-separated strings in selection order.
                // Afterwards the state is reset, the commands are recomputed for an empty
                // selection, and the grid is refreshed.
                WriteLiteral(@""", { ids: self.SelectedIds.join("", ""), orders: self.SelectedOrder.join("", "") }, function (data) {
                                    self.actionsAfterDelete();
                                });
                        }
                    });
                });
            },
            actionsAfterDelete: function () {
                var self = this;
                self.initializeComponent();
                self.setCommands();
                self.refreshGrid();
            }
        }

        var approvalItemHelper = new ApprovalItemHelper();
        var gridSettings = new GridSettings($('#");
#nullable restore
#line (164,49)-(164,68) 1 "C:\Users\builder\source\repos\MimerexWorkflows\Mimerex.WebApp\Views\ApprovalScheme\ApprovalItems.cshtml"
// GridSettings wraps the grid element found by the same SafeName id. It is created after the
// helper, which is safe because the helper reads gridSettings only inside event handlers.
Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                // The three selection events each rebuild SelectedIds and SelectedOrder from the
                // highlighted rows and then send commands, so the arrows and edit state always
                // follow the current highlight. A double-click tries to edit, which succeeds only
                // with one row selected.
                WriteLiteral(@"'));


        gridSettings.$grid.on('highlight', function () {
            approvalItemHelper.addItems();
            approvalItemHelper.setCommands();
        });

        gridSettings.$grid.on('unhighlight', function () {
            approvalItemHelper.addItems();
            approvalItemHelper.setCommands();
        });

        gridSettings.$grid.on('unhighlightMultiSelect', function () {
            approvalItemHelper.addItems();
            approvalItemHelper.setCommands();
        });

        gridSettings.$grid.on('dblclickRow', function (e, key, data) {
            approvalItemHelper.editApprovalItem();
            approvalItemHelper.setCommands();
        });
    </script>
");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// These injected properties are set before ExecuteAsync runs. Url builds the action URLs
        /// in the script, and Html renders the grid and the hidden field.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.ApprovalSchemes.ApprovalItemsModel> Html { get; private set; } = default!;
        /// <summary>
        /// Holds the scope manager, which stays null until first use.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            // Created on first access and bound to the page's writing-scope callbacks, so tag
            // helper child content is captured and does not go straight to the output.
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
        /// One runner per page instance; it executes the helpers registered on each execution
        /// context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer = null;
        /// <summary>
        /// Refers to the current tag helper context. Begin and End reassign it, so it is valid only
        /// between those calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = null;
        /// <summary>
        /// Holds the Text helper between its creation and the run, so its Intent can be set and
        /// recorded.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text = null;
    }
}
#pragma warning restore 1591
