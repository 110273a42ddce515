/*
 * Renders a single user's detail page. ExecuteAsync sets page-level ViewBag values and the admin
 * layout, then writes a wrapping div filled by the "../User/_Detail" partial, which gets the same
 * UserDetailsModel instance. The assembly attribute registers Views_User_Detail under the
 * "/Views/User/Detail.cshtml" path, so MVC can find this type by that path. The partial runs
 * through one tag helper execution context, which must be opened with Begin, then filled, run,
 * written and closed with End, in that order and inside one call.
 */
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_User_Detail), @"mvc.1.0.view", @"/Views/User/Detail.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Resources;
    using static Mimerex.WebApp.Resources.Localization;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Models.Users;
#line 1 "C:\dev\mimerex\Mimerex.WebApp\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "C:\dev\mimerex\Mimerex.WebApp\Views\_ViewImports.cshtml"
using System.Threading.Tasks;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "C:\dev\mimerex\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "C:\dev\mimerex\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "C:\dev\mimerex\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Mimerex.WebApp;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "C:\dev\mimerex\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "C:\dev\mimerex\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Mimerex.WebApp.Resources;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "C:\dev\mimerex\Mimerex.WebApp\Views\_ViewImports.cshtml"
using static Mimerex.WebApp.Resources.Localization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "C:\dev\mimerex\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Mimerex.WebApp.Models;

#line default
#line hidden
#nullable disable
    
    #line default
    #line hidden
    
    #nullable restore
    /// <summary>
    /// The SHA-256 checksums identify the view source and its imports to Razor's hosting layer.
    /// CreateNewOnMetadataUpdate makes a hot-reload edit produce a new type instead of patching
    /// this one.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"e6ba7b103f615c4ff94ee966e45f66ba1d1f225719b28b2454adb862a2f9c2b6", @"/Views/User/Detail.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/User/Detail.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_User_Detail : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Users.UserDetailsModel>
    {
        /// <summary>
        /// Static and shared by every render because the partial name never changes.
        /// "../User/_Detail" is looked up relative to this view's folder, so it steps out of User
        /// and back into it.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "../User/_Detail", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Created on first access because a field initializer cannot reference instance members
        /// such as StartTagHelperWritingScope. Later reads return the same manager, which keeps
        /// every Begin and End on one stack.
        /// </summary>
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
        /// <summary>
        /// CreateTagHelper assigns a fresh instance on each ExecuteAsync, so nothing from an
        /// earlier render carries over.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line (1,3)-(7,1) "C:\dev\mimerex\Mimerex.WebApp\Views\User\Detail.cshtml"

    // Set before any markup is written. The layout is rendered only after this body finishes, so
    // it sees these ViewBag entries.
    ViewBag.PageContentStyle = "padding: 0px;";
    ViewBag.PageContentClass = "layout__surface-undo";
    ViewBag.ShowNavigation = false;
    Layout = "~/Views/Shared/_LayoutAdmin.cshtml";
    // Model.sPerson becomes the page title. A null Model throws here, before any of the partial is
    // rendered.
    ViewBag.Title = Model.sPerson;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"section-detail-index \">\r\n    ");
            // Begin pushes a new context for a self-closing partial tag. The empty async lambda
            // stands in for child content, which a self-closing tag never has.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "e6ba7b103f615c4ff94ee966e45f66ba1d1f225719b28b2454adb862a2f9c2b64575", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // The name comes from the shared static attribute. Its Value is typed object, hence
            // the cast.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The partial receives this page's Model as the same reference, so _Detail works on
            // exactly what this view was given.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)Model;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // RunAsync lets the PartialTagHelper process the context, which renders the named
            // partial into the context's output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // The tag's own child content is rendered into the output only when no helper set
            // content. Here that child content is empty.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // The output is written as HTML content rather than as an encoded string, so the
            // partial's markup reaches the response as is.
            Write(__tagHelperExecutionContext.Output);
            // End pops this context and returns the enclosing one. Skipping it would leave the
            // scope stack unbalanced for any later tag helper.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The view activator assigns each RazorInject property before ExecuteAsync runs. default!
        /// only quiets nullable warnings until then.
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
        public IHtmlHelper<Mimerex.WebApp.Models.Users.UserDetailsModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
