#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared__NodesTree), @"mvc.1.0.view", @"/Views/Shared/_NodesTree.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    #nullable restore
    #line 1 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 2 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 3 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
using Mimerex.Apps;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 4 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
using Mimerex.Context;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 5 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
using Mimerex.Global;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 6 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
using Mimerex.WebApp;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 7 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 8 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 9 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
using Mimerex.WebApp.Resources;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 10 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 11 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
#nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"79475632d372a08fc883ab19395ebcc05071370c346318b66425653c4c04dbcc", @"/Views/Shared/_NodesTree.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/_NodesTree.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared__NodesTree : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.NodesTreeModel>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "79475632d372a08fc883ab19395ebcc05071370c346318b66425653c4c04dbcc5659", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData) { { "modalTitle", string.IsNullOrEmpty(Model.DialogName)?Mimerex.WebApp.Resources.Localization.SelectNodeFromTree:Model.DialogName } };
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n<div class=\"modal-dialog__content__wrapper\">\r\n    <div class=\"searchNode col-sm-12 col-md-12\">\r\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "79475632d372a08fc883ab19395ebcc05071370c346318b66425653c4c04dbcc7858", async() => {
                WriteLiteral("\r\n            <div class=\"input-group\">\r\n                ");
                Write(Html.TextBox("SearchDevice", null, new { @class = "form-control", tabindex = 1, autofocus = true, placeholder = Mimerex.WebApp.Resources.Localization.Find }));
                WriteLiteral("\r\n                <div class=\"input-group-btn no-tear\">\r\n                    <div");
                BeginWriteAttribute("class", " class=\"", 827, "\"", 914, 4);
                WriteAttributeValue("", 835, "clickable", 835, 9, true);
                WriteAttributeValue(" ", 844, "fabric-icon__secondary-font-size", 845, 33, true);
                WriteAttributeValue(" ", 877, "icon-ic_fluent_", 878, 16, true);
#nullable restore
#line 16 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
WriteAttributeValue("", 893, "search_20_regular", 893, 21, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" onclick=\"searchInNodeTree(); return false;\"></div>\r\n                </div>\r\n            </div>\r\n        ");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n    <div class=\"input-group\" id=\"cntSearched\"></div>\r\n    <div class=\"left treeContainer treeContainerModal padding-left-20\">\r\n        <div id=\"nodeTree\" class=\"wunderbaum\"></div>\r\n    </div>\r\n</div>\r\n\r\n<fluent-button slot=\"action\" id=\"tree-submit\" appearance=\"primary\">");
#nullable restore
#line 26 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
                                                                                   Write(Mimerex.WebApp.Resources.Localization.Select);

#line default
#line hidden
#nullable disable
            WriteLiteral("</fluent-button>\r\n<fluent-button slot=\"action\" onclick=\"closeModalDialog(this);\">");
#nullable restore
#line 27 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
                                                             Write(Mimerex.WebApp.Resources.Localization.Cancel);

#line default
#line hidden
#nullable disable
            WriteLiteral("</fluent-button>\r\n\r\n");
#nullable restore
#line 29 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
Write(Html.Hidden("nodes", Html.Raw(Newtonsoft.Json.JsonConvert.SerializeObject(Model.nodes))));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"

<script>
	var wbTreeInstance = null;
	var loadNextChildren = false;

	$(document).ready(function () {
		initTree();
	});

	$('#search-device-form').submit(function () {
		return false;
	});

	$(""#SearchDevice"").on(""keyup"", function (e) {
		e.preventDefault();
		if (e.keyCode === 13) {
			searchInNodeTree();
		}
	});

	$('#tree-submit').click(function () {
		const node = wbTreeInstance?.getActiveNode();
		submitSelection(node);
	});

	async function searchInNodeTree() {
		const searchText = $('#SearchDevice').val();
		const selectedNode = wbTreeInstance?.getActiveNode();
		const currentNodeId = selectedNode ? selectedNode.key : null;

		const url = CreateUrl('");
#nullable restore
#line 61 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
           Write(Url.DefaultAction("SearchTree", "Objects"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\', {\r\n\t\t\tsearchedText: searchText,\r\n\t\t\tsearchInNames: true,\r\n\t\t\tselectedNodeId: currentNodeId,\r\n\t\t\tmodal: true,\r\n\t\t\tpurpose: \'");
#nullable restore
#line 66 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
                Write(Model.Purpose);

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n\t\t\tcheckPermission: ");
#nullable restore
#line 67 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
                        Write(Json.Serialize(Model.CheckWritePermission));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
		}, true);

		try {
			const res = await fetch(url);           
			if (!res.ok) throw new Error(`Server error: ${res.statusText}`);
			const data = await res.json();
			$('#nodes').val(JSON.stringify(data));

			await wbTreeInstance.load(data);
            var count = 0;
            if(searchText.length > 0)
                count = wbTreeInstance.filterNodes((node) => { return node.data.target === true }, {autoExpand: true, mode: 'mark'});
			$('#cntSearched').text(Localization['CountOfFoundNodes'] + count);
		} catch (error) {
			console.error(""Search failed:"", error);
		}
	}

	function normalizeIcon(icon) {
		if (!icon) return null;

		if (icon.startsWith('<')) {
			const match = icon.match(/url\([""']?(.*?)[""']?\)/);
			return match ? match[1] : null;
		}
		return icon;
	}

	function submitSelection(node) {
		if (!node) return;

		if ('");
#nullable restore
#line 104 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
     Write(Model.InputTargetId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\'.length) {\r\n\t\t\tvar target = \'");
#nullable restore
#line 105 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
          Write(Model.InputTargetId);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"';
			if (target === ""TargetObjects_Suggest"") {
");
            WriteLiteral("				const suggestComponent = document.querySelector(`mimerex-suggest[name=\"${target}\"]`);\r\n				if (suggestComponent) {\r\n                    suggestComponent.addById(node.key);\r\n				} else {\r\n					let suggestionBox = $(document).find(\'[data-type=ObjectList]\').data(\'plugin_suggestion\');\r\n					let item = {\r\n						Id: node.key,\r\n						Name: htmlDecode(node.title),\r\n						Icon: normalizeIcon(node.data?.icon ?? node.icon)\r\n					};\r\n					if (suggestionBox !== undefined)\r\n						suggestionBox.addSelectedItemToList(item);\r\n				}\r\n			} else {\r\n");
            WriteLiteral(@"                const suggestComponent = document.querySelector(`mimerex-suggest[name=""${target}""]`);
                if (suggestComponent) {
                    suggestComponent.addById(node.key);
				} else {
					$('input[name=' + target + ']').val(node.key);
					$('input[name=' + target + ']').suggestionbox('refreshValues');
				}
			}
		}
		else if ($('#ObjectId').length) {   
            const suggestComponent = document.querySelector('mimerex-suggest[name=""ObjectId""]');
            if (suggestComponent) {
                suggestComponent.addById(node.key);
			} else {
				$('#ObjectId').val(node.key);
				$('input[name=ObjectId]').suggestionbox('refreshValues');
			}
		}
		if ($('#lintNodeId').length) {   
            const suggestComponent = document.querySelector('mimerex-suggest[name=""lintNodeId""]');
            if (suggestComponent) {
                suggestComponent.addById(node.key);
			} else {
				$('#lintNodeId').val(node.key);
				$('input[name=lintNodeId]').suggestionbox('refreshValues');
			}
		}
		if ('");
#nullable restore
#line 145 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
     Write(Model.Purpose);

#line default
#line hidden
#nullable disable
            WriteLiteral("\' === \'");
#nullable restore
#line 145 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
                                  Write(Mimerex.WebApp.Models.Objects.ObjectTreePurpose.New);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"') {
			$('.treeContainer').assetObjectsTree('CreateNewObject', node.key);
		}

        if ($('#device-tree-select').length > 0){
            closeModalDialog('#device-tree-select');
        } else {
            closeModalDialog('.modal-dialog__content');
        }
		return true;
	}

	function htmlDecode(input) {
		var e = document.createElement('div');
		e.innerHTML = input;
		return e.childNodes.length === 0 ? """" : e.childNodes[0].nodeValue;
	}

	function getAsyncUrl(nodeId) {
		var url = CreateUrl('");
#nullable restore
#line 167 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
           Write(Url.DefaultAction("ExpandTree", "Objects"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\', {\r\n\t\t\tnodeId: nodeId,\r\n\t\t\tshowAllObjects: $(\'#editNodeSecurityRight\').length > 0,\r\n\t\t\tshowRequiredPropAlert: false,\r\n\t\t\tloadNextChildren: loadNextChildren,\r\n\t\t\tisCreatingNewObject: (\'");
#nullable restore
#line 172 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
                             Write(Model.Purpose);

#line default
#line hidden
#nullable disable
            WriteLiteral("\' === \'");
#nullable restore
#line 172 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
                                     Write(Mimerex.WebApp.Models.Objects.ObjectTreePurpose.New);

#line default
#line hidden
#nullable disable
            WriteLiteral("\'),\r\n\t\t\tisTemplatesTree: (\'");
#nullable restore
#line 173 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
                             Write(Model.Purpose);

#line default
#line hidden
#nullable disable
            WriteLiteral("\' === \"Templates\"),\r\n\t\t\tcheckPermission: ");
#nullable restore
#line 174 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
                        Write(Json.Serialize(Model.CheckWritePermission));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
		}, false);
		loadNextChildren = false;
		return url;
	}

	async function loadChildren(nodeId) {
		const url = getAsyncUrl(nodeId);
		const res = await fetch(url, { method: ""POST"" });
		return await res.json();
	}

	async function initTree() {
		if (wbTreeInstance) wbTreeInstance.destroy();
		let initialNodes = [];
		const nodesField = document.getElementById(""nodes"");
		if (nodesField && nodesField.value) {
			initialNodes = JSON.parse(nodesField.value);
		} else {
			initialNodes = await loadChildren(0);
		}

		wbTreeInstance = new mar10.Wunderbaum({
			id: ""nodesTreeElem"",
			element: document.getElementById(""nodeTree""),
			icon: true,
			checkbox: false,
			showSpinner: false,
			selectMode: ""single"",
			iconMap: {
				expanderExpanded: ""bi icon-ic_fluent_"" + LAYOUT_GLOBAL.icons.treeCollapse,
				expanderCollapsed: ""bi icon-ic_fluent_"" + LAYOUT_GLOBAL.icons.treeExpand,
				loading: ""bi wb-expander-spinner""
			},
			source: initialNodes,
			lazyLoad: function (e) {
			");
            WriteLiteral(@"	const parentId = parseInt(e.node.key) || 0;
				return {
                    url: getAsyncUrl(parentId),
                    body: null,
                    options: {
                        method: ""POST"",
                        headers: { ""Content-Type"": ""application/json"" }
                    }
                };
			},
			activate: function (e) {
				const n = e.node;
                if (n.data && n.data.className == ""show-more"")  {
					handleShowMore(n);
					return;
				}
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
			dblclick: function (e) {
				const n = e.node;
                if (n.data && n.data.className == ""show-more""){
                    return;
                }
				else if (n) {
					submitSelection(n);
				}
			}
		});

		const selectedNodeId = parseInt('");
#nullable restore
#line 246 "/Users/developer/repos/mimerex/src/Mimerex.WebApp/Views/Shared/_NodesTree.cshtml"
                            Write(Model.Value);

#line default
#line hidden
#nullable disable
            WriteLiteral("\', 10);\r\n\t\tif (selectedNodeId > 0) {\r\n            const node = wbTreeInstance.findKey(String(selectedNodeId));\r\n\t\t\tif (node) {\r\n\t\t\t\tnode.setActive(true);\r\n\t\t\t}\r\n\t\t}\r\n\t}\r\n\r\n\tasync function handleShowMore(node) {\r\n\t\ttry {\r\n\t\t\tconst parent = node.parent;\r\n\t\t\tconst pid = parent ? parent.key : 0;\r\n\t\t\tloadNextChildren = true;\r\n\t\t\tconst moreChildren = await loadChildren(pid);\r\n\t\t\tnode.remove();\r\n\t\t\tif (parent) parent.addChildren(moreChildren);\r\n\t\t} catch (e) {\r\n\t\t\tconsole.error(\"Failed to load more children:\", e);\r\n\t\t}\r\n\t}\r\n</script>\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.NodesTreeModel> Html { get; private set; } = default!;
        #nullable disable
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning restore 0169
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", (object)"_ModalHeader", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("search-device-form"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("js-allow-double-submission"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
