#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Product_Detail__General), @"mvc.1.0.view", @"/Views/AM/Product/Detail/_General.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
    using System.Data.Common;
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
    using Mimerex.WebApp.Models.AM.Product;
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
    
    #line default
    #line hidden
    #line 2 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
    
    #line default
    #line hidden
    #line 3 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
    using static Mimerex.WebApp.Resources.Localization;
    
    #line default
    #line hidden
    #line 4 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
    using Mimerex.WebApp.Models.AM.Product;
    
    #line default
    #line hidden
    #line 5 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
    
    #line default
    #line hidden
    #line 6 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
    using Mimerex.WebApp.Models.Database;
    
    #line default
    #line hidden
    #line 7 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
    
    #line default
    #line hidden
    #line 8 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
    
    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"5f5a22a3c1fbbbfe3f051aedc0ea7d685922056b2e7cf2417e61c74f9fcb9685", @"/Views/AM/Product/Detail/_General.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/AM/Product/Detail/_General.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_AM_Product_Detail__General : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.Product.ProductGeneralTabModel>
    #nullable disable
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            
#line 11 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
  
    int columnIndex = 0;

#line default
#line hidden
            WriteLiteral("\r\n<div class=\"general\">\r\n    <div class=\"columnMerge noLeftPadding\">\r\n        ");
            Write(
#nullable restore
#line 15 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
         Html.DisplayFor(m => m.Product.Certified, "BoolField", new { Label = Mimerex.WebApp.Resources.Localization.Certified})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n        ");
            Write(
#nullable restore
#line 16 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
         Html.DisplayFor(m => m.Product.PricePerUnit, "DoubleField", new { Label = Mimerex.WebApp.Resources.Localization.PricePerUnit})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n        ");
            Write(
#nullable restore
#line 17 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
         Html.DisplayFor(m => m.Product.Licensing, "StringField", new { Label = Mimerex.WebApp.Resources.Localization.Licensing})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n        ");
            Write(
#nullable restore
#line 18 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
         Html.DisplayFor(m => m.Product.Language, "StringField", new { Label = Mimerex.WebApp.Resources.Localization.Language})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n        ");
            Write(
#nullable restore
#line 19 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
         Html.DisplayFor(m => m.Product.Description, "StringField", new { Label = Mimerex.WebApp.Resources.Localization.Description, AllowNewLines = true})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n        ");
            Write(
#nullable restore
#line 20 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
         Html.DisplayFor(m => m.Product.OperatingSystem, "BoolField", new { Label = Mimerex.WebApp.Resources.Localization.OperatingSystem})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 22 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
     foreach (ColumnValue cv in Model.Product.CustomColumns().GetValues())
    {
        if ((columnIndex % 10) == 0)
        {
            if (columnIndex != 0)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral(" </div>");
            WriteLiteral("&nbsp;");
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("<div class=\"columnMerge noLeftPadding\">");
#nullable restore
#line 29 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
        }

#line default
#line hidden
#nullable disable
            Write(
#nullable restore
#line 30 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
             Html.DisplayFor(m => cv, "ColumnValue", new { AllowNewLines = true })

#line default
#line hidden
#nullable disable
            );
#nullable restore
#line 31 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_General.cshtml"
        columnIndex++;
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.AM.Product.ProductGeneralTabModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
