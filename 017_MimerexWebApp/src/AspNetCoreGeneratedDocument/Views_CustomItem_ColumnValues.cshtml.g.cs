#pragma warning disable 1591
#pragma warning disable 0414
#pragma warning disable 0219
#pragma warning disable 8019

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_CustomItem_ColumnValues), @"mvc.1.0.view", @"/Views/CustomItem/ColumnValues.cshtml")]
namespace AspNetCoreGeneratedDocument {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Mvc.TagHelpers;
    using global::Microsoft.AspNetCore.Mvc.ViewComponents;
    using global::Microsoft.AspNetCore.Html;
    using global::Microsoft.AspNetCore.Mvc.Razor;
#nullable restore
#line (2,1)-(2,17) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (3,1)-(3,30) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
#nullable disable
#nullable restore
#line (4,1)-(4,28) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
using Mimerex.WebApp.Models.CustomItems;

#line default
#line hidden
#nullable disable
#nullable restore
#line (5,1)-(5,26) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
using Mimerex.WebApp.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line (6,1)-(6,32) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"f974445786b4c2b6a6aa93e4dfc10ba847a57cff79f85540c1a73e29e1b50db4", @"/Views/CustomItem/ColumnValues.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/CustomItem/ColumnValues.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_CustomItem_ColumnValues : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.CustomItems.CustomItemColumnValuesModel>
    {
        #line hidden
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_ColumnValuesTree", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        #pragma warning restore 0169
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line (10,4)-(12,5) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
  
    Layout = "~/Views/Shared/_AdminForms.cshtml";
    ViewBag.Title = Model.Title + " - " + Mimerex.WebApp.Resources.Localization.ValueList;

#line default
#line hidden
#nullable disable
#nullable restore
#line (14,4)-(15,75) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
    bool isPopup = ViewBag.isPopup != null ? ViewBag.isPopup : Context.GetParam("Popup") == bool.TrueString;
    int selectedId = Context.GetParam("SelectedId") != null ? int.Parse(Context.GetParam("SelectedId")) : 0;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"page__title\">\r\n    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f974445786b4c2b6a6aa93e4dfc10ba847a57cff79f85540c1a73e29e1b50db45656", async() => {
                Write(ViewBag.Title);
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n</div>\r\n\r\n<mimerex-card size=\"large\">\r\n    <div class=\"no-col-padding form-col\">\r\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "f974445786b4c2b6a6aa93e4dfc10ba847a57cff79f85540c1a73e29e1b50db47321", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)Model.Tree;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n</mimerex-card>\r\n\r\n\r\n");
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n\t");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f974445786b4c2b6a6aa93e4dfc10ba847a57cff79f85540c1a73e29e1b50db49082", async() => {
                    WriteLiteral(@"
		var wbTree;
		var lastSelectedId = 0;
		var customItemColumnValuesHelper = null;
		var refreshOpeningWindow = '");
#nullable restore
#line (87,29)-(87,53) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                              Write(Model.RefreshOpeningWindow.ToString().ToLower());

#line default
#line hidden
#nullable disable
                    WriteLiteral(@"' === 'true';

		function CustomItemColumnValuesHelper() {
			this.ShowPrevNode = false;
			this.ShowNextNode = false;
			this.ShowNextParent = false;
			this.ShowInner = true;
			this.Selected = 0;
			this.init();
		}

		CustomItemColumnValuesHelper.prototype = {
			init: function () { 
			},
			setCommands: function () {
				var self = this;
				getNewCommands(1052, JSON.stringify(self), null, null);
			},
			disableCommands: function () {
				this.ShowPrevNode = false;
				this.ShowNextNode = false;
				this.ShowNextParent = false;
				this.ShowInner = false;
			}
		}

		$(document).ready(function () {
			customItemColumnValuesHelper = new CustomItemColumnValuesHelper();

			setTimeout(function () {
				wbTree = new mar10.Wunderbaum({
					id: ""tree"",
					element: document.getElementById(""tree""),
					source: JSON.parse($('#Values').val()),
					selectMode: ""single"",
					icon: false,
					showSpinner: false,
                    iconMap: {
                        expanderExpanded: ""bi icon-ic_fluent_"" + LAYOUT_GLOBAL.icons.treeCollapse,
                        expanderCollapsed: ""bi icon-ic_fluent_"" + LAYOUT_GLOBAL.icons.treeExpand,
                        loading: ""bi wb-expander-spinner""
                    },
                    click: function (e) {
                        const n = e.node;
                        const evt = e.event;
                        if (!n || !evt) return;

                        if ($(evt.target).closest('.wb-expander').length) {
                            n.setExpanded(!n.expanded);
                            evt.stopPropagation();
                            return false;
                        }
                        return true;
                    },
					activate: (e) => { onSelected(e.node); }
				});

                wbTree.expandAll();
				var node = wbTree.findKey('");
#nullable restore
#line (142,30)-(142,45) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                                     Write(selectedId.ToString());

#line default
#line hidden
#nullable disable
                    WriteLiteral(@"');
				if (node) {
					node.setActive(true);
					onSelected(node);
				}
			}, 10);
		});

		function onSelected(node) {
			var selectedValueId = 0;
			if (node && node.isActive()) {
				selectedValueId = node.key;
			}
			if (lastSelectedId === selectedValueId) {
				node.setActive(false);
				lastSelectedId = 0;
			} else {
				lastSelectedId = selectedValueId;
			}
			updateCommands();
		};

		function updateCommands() {
			customItemColumnValuesHelper.Selected = 0;
			var node = wbTree.getActiveNode();
			if (node) {
				customItemColumnValuesHelper.Selected = node.key;
				customItemColumnValuesHelper.ShowInner = node.getPrevSibling() !== null;
				customItemColumnValuesHelper.ShowPrevNode = node.getPrevSibling() !== null;
				customItemColumnValuesHelper.ShowNextNode = node.getNextSibling() !== null;
                customItemColumnValuesHelper.ShowNextParent = (node.parent !== null && node.parent.key != ""__root__"");
			}
			customItemColumnValuesHelper.setCommands();
		}

		function hideCommandsInNavBar(hide) {
			if (hide) {
				$('.navigation-bar-others').hide();
			} else {
				$('.navigation-bar-others').show();
			}
		}

		function deleteColumnValue() {
			var node = wbTree.getActiveNode();
			if (node) {
                ShowModalDialog([
                        DialogButtonFactory.Destructive(),
                        DialogButtonFactory.CancelDestructive()
                    ], Localization.DeleteColumnValue, Localization['Warning'], function (result) {
					if (result === DialogButtons.Destructive) {
						node.remove();
						$.post('");
#nullable restore
#line (200,14)-(200,81) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                          Write(Url.DefaultAction(("DeleteColumnValue"), ("CustomItem")));

#line default
#line hidden
#nullable disable
                    WriteLiteral("', { columnId: ");
#nullable restore
#line (200,111)-(200,132) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                                                                      Write(Model.ColumnId);

#line default
#line hidden
#nullable disable
                    WriteLiteral(", columnValueId: node.key },\r\n\t\t\t\t\t\t\tfunction () {\r\n\t\t\t\t\t\t\t\tupdateCommands();\r\n\t\t\t\t\t\t\t\trefreshGrid();\r\n\t\t\t\t\t\t\t}\r\n\t\t\t\t\t\t);\r\n\t\t\t\t\t}\r\n\t\t\t\t});\r\n\t\t\t}\r\n\t\t}\r\n\r\n\t\tfunction addColumnValue() {\r\n\t\t\tvar node = wbTree.getActiveNode();\r\n\t\t\tvar parentValueId = node ? node.key : null;\r\n\t\t\tShowModalWindow('");
#nullable restore
#line (212,19)-(212,85) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                        Write(Url.DefaultAction(("AddColumnValue"), ("CustomItem")));

#line default
#line hidden
#nullable disable
                    WriteLiteral("\', { itemId: \'");
#nullable restore
#line (212,98)-(212,119) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                                                      Write(Model.ColumnId);

#line default
#line hidden
#nullable disable
                    WriteLiteral(@"', parentValueId: parentValueId }, function (data) {
				refreshGrid();
				window.location.href = CreateUrl(""");
#nullable restore
#line (214,38)-(214,100) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                                            Write(Url.DefaultAction(("ColumnValues"), ("CustomItem")));

#line default
#line hidden
#nullable disable
                    WriteLiteral(@""",
					{ 'Popup': '");
#nullable restore
#line (215,18)-(215,33) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                         Write(isPopup.ToString());

#line default
#line hidden
#nullable disable
                    WriteLiteral("\', \'SelectedId\': data.lastSelectedId }, false);\r\n\t\t\t\tvar shimmerOptions = {\r\n\t\t\t\t\twin: isPopup ? window : null,\r\n\t\t\t\t\turl: window.location.href,\r\n\t\t\t\t\tisPopup: isPopup\r\n\t\t\t\t}\r\n\t\t\t\tloadingShimmer($(\'.layout_body_content\'), shimmerOptions);\r\n\t\t\t}, { lastSelectedId: lastSelectedId });\r\n\t\t}\r\n\r\n\t\tfunction editColumnValue() {\r\n\t\t\tvar node = wbTree.getActiveNode();\r\n\t\t\tif (node) {\r\n\t\t\t\tShowModalWindow(\'");
#nullable restore
#line (228,20)-(228,86) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                           Write(Url.DefaultAction(("EditColumnValue"), ("CustomItem")));

#line default
#line hidden
#nullable disable
                    WriteLiteral(@"', { selectedValueId: node.key }, function (data) {
					refreshGrid();
					window.location.href = CreateUrl(""");
#nullable restore
#line (230,43)-(230,105) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                                               Write(Url.DefaultAction(("ColumnValues"), ("CustomItem")));

#line default
#line hidden
#nullable disable
                    WriteLiteral(@""",
						{ 'Popup': '");
#nullable restore
#line (231,19)-(231,34) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                             Write(isPopup.ToString());

#line default
#line hidden
#nullable disable
                    WriteLiteral(@"', 'SelectedId': data.lastSelectedId }, false);
					var shimmerOptions = {
						win: isPopup ? window : null,
						url: window.location.href,
						isPopup: isPopup
					}
					loadingShimmer($('.layout_body_content'), shimmerOptions);
				}, { lastSelectedId: lastSelectedId });
			}
		}

		function sendUpdate(action) {
            var node = wbTree.getActiveNode();
            if (!node) return;

            hideCommandsInNavBar(true);

            if (action === ""prevNode"" && node.getPrevSibling()) {
                var sibling = node.getPrevSibling();
                var swaps = GetDataForSwap(sibling, node);
                node.moveTo(sibling, ""before"");
                postSwapOrders(swaps);
            }
            else if (action === ""nextNode"" && node.getNextSibling()) {
                var sibling = node.getNextSibling();
                var swaps = GetDataForSwap(sibling, node);
                node.moveTo(sibling, ""after"");
                postSwapOrders(swaps);
            }
            else if (action === ""nextParent"" && node.parent && node.parent.key !== ""__root__"") {
                var newParentId = getParentId(node.parent);
                node.moveTo(node.parent, ""after"");
                postLevelChange(parseInt(node.key), newParentId);
            }
            else if (action === ""inner"" && node.getPrevSibling()) {
                var newParent = node.getPrevSibling();
                node.moveTo(newParent, ""appendChild"");
                postLevelChange(parseInt(node.key), parseInt(newParent.key));
            }
        }

        function getParentId(node) {
            return (!node.parent || node.parent.key === ""__root__"") ? null : parseInt(node.parent.key);
        }

        function GetDataForSwap(node, sibling) {
            return [
                { data: { id: parseInt(node.key), order: sibling.data.order } },
                { data: { id: parseInt(sibling.key), order: node.data.order } }
            ];
        }

        function postSwapOrders(swaps) {
            $.post('");
#nullable restore
#line (292,20)-(292,91) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
               Write(Url.DefaultAction(("SwapColumnValueOrders"), ("CustomItem")));

#line default
#line hidden
#nullable disable
                    WriteLiteral("\',\r\n                { columnId: \'");
#nullable restore
#line (293,30)-(293,51) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                       Write(Model.ColumnId);

#line default
#line hidden
#nullable disable
                    WriteLiteral(@"', swaps: JSON.stringify(swaps) },
                function () {
                    updateCommands();
                    refreshGrid();
                }
            );
        }

        function postLevelChange(nodeId, newParentId) {
            $.post('");
#nullable restore
#line (302,20)-(302,96) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
               Write(Url.DefaultAction(("ChangeColumnValueLevel"), ("CustomItem")));

#line default
#line hidden
#nullable disable
                    WriteLiteral("\',\r\n                { columnId: \'");
#nullable restore
#line (303,30)-(303,51) "C:\Mimerex.Global\Mimerex.WebApp\Views\CustomItem\ColumnValues.cshtml"
                       Write(Model.ColumnId);

#line default
#line hidden
#nullable disable
                    WriteLiteral(@"', nodeId: nodeId, newParentId: newParentId },
                function () {
                    updateCommands();
                    refreshGrid();
                }
            );
        }

        function refreshGrid() {
            if (LAYOUT_GLOBAL.device.mobileDeviceOrOA == false && openerExists()) {
                if (window.opener.$('#WebApp-CustomItemsGrid').length > 0) {
                    window.opener.$('#WebApp-CustomItemsGrid').alvaogrid('refresh');
                } else if(refreshOpeningWindow) {
                    window.opener.location.reload();
                }
            }
        }
	");
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_1.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.CustomItems.CustomItemColumnValuesModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
