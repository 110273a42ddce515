/*
 * Renders the files attached to a temporary upload that has an AttachmentsModel. It writes hidden
 * fields for the upload id and count, an upload link built from the "_AsyncLinkButton" partial,
 * and then one entry per file. Each entry is either a download link to a stored document with its
 * size or a link attachment showing its URL. Every entry has a delete link that points at the
 * document removal action. Each file's details are fetched from the temporary documents store on
 * every render, and the closing tags are written only when a model exists.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_EditorTemplates_TemporaryAttachments), @"mvc.1.0.view", @"/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Mvc.Rendering;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    using Mimerex.WebApp.Controllers;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.Models.Database;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Models.Common;
    using Mimerex.WebApp.Service.Common.Interfaces;
    using Mimerex.WebApp.Infrastructure;

    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"99538f19f6361abbac003c0311b3830aefe9ef561dd03bc1173dc2113a53a80f", @"/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_EditorTemplates_TemporaryAttachments : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AttachmentsModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
    WriteLiteral("\r\n");
#nullable restore
#line (2,1)-(83,2) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"

    // A null model writes nothing at all, not even the wrapper elements.
    if (Model != null)
    {
        var htmlAttributes = new Dictionary<string, object>();
        // A missing value counts as false; a stored value that is not a bool makes the cast throw.
        if ((bool?)ViewData["checkAttLimit"] ?? false)
        {
            // The hidden upload-id input then carries the checkAttLimit attribute with no value.
            htmlAttributes.Add("checkAttLimit", null);
        }

#line default
#line hidden
#nullable disable

#nullable restore
#line (3,5)-(3,81) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
WriteLiteral("<div class=\"temporary-attachments\">");
// Posts the upload id back with the form so later requests can find the same temporary files.
Write(Html.HiddenFor(m => m.UniqueUploadId, htmlAttributes));

#line default
#line hidden
#nullable disable

#nullable restore
#line (3,81)-(3,137) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
Write(Html.HiddenFor(m => m.Count));
        // the link that uploads the files picked into this upload (_AsyncLinkButton and upload.js, which list each
        // file under it); the bar's Attachment command clicks its input through .fileinput-button
        string uploadLinkId = Html.IdFor(m => m.UniqueUploadId) + "_upload";
        WriteLiteral("<span class=\"fileinput-button\">");
        // The partial gets a copy of this page's ViewData plus the link id, the upload id and the
        // checkAttLimit flag.
        Write(await Html.PartialAsync("_AsyncLinkButton", Model, new Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData) { ["id"] = uploadLinkId, ["uniqueId"] = Model.UniqueUploadId, ["checkAttLimit"] = (bool?)ViewData["checkAttLimit"] ?? false }));
        WriteLiteral("</span>\r\n<div class=\"documents\" data-parent-id=\"" + uploadLinkId + "\">\r\n");

#line default
#line hidden
#nullable disable

#nullable restore
#line (3,137)-(4,61) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"

        // Maps each file id to the name shown as its link text.
        IDictionary<Guid, string> files = Model.GetFiles();
        
        foreach (Guid id in files.Keys)
        {
            string fileSize;

            // Resolved from the container on every file, so a page with n files makes n store
            // lookups.
            StreamedDocument streamedDocument = DIContainerAccessor.Get<ITemporaryDocumentsStore>().Get(Model.UniqueUploadId, id);
            // -1 stands for a document with no stream and yields an empty size. Integer division
            // truncates: 500 gives "(500 B)", 1024 gives "(1 kB)", 2047 gives "(1 kB)", and
            // 5,500,000 gives 5,371 kB and then "(5 MB)".
            long size = streamedDocument.oDocument?.Length ?? -1;
            if (size < 0) fileSize = "";
            else if (size < 1024) fileSize = "(" + size + " B)";
            else if (size < 1024 * 1024) fileSize = "(" + size / 1024 + " kB)";
            else fileSize = "(" + size / 1024 / 1024 + " MB)";

            // A null Url means a stored file, linked through the Temporary document action;
            // otherwise the entry is a link attachment.
            if (streamedDocument.Url == null)
            {

#line default
#line hidden
#nullable disable

    WriteLiteral("            <span><a tabindex=\"1\" class=\"download\" download");
    BeginWriteAttribute("href", " href=\"", 1782, "\"", 1881, 1);
#nullable restore
#line (11,111)-(11,175) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
WriteAttributeValue("", 1789, UrlHelper.Action("Temporary", "Document", new { id, uniqueId = Model.UniqueUploadId }), 1789, 92, false);

#line default
#line hidden
#nullable disable
    EndWriteAttribute();
    WriteLiteral(">");
#nullable restore
#line (11,177)-(11,190) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
Write(files[id]);

#line default
#line hidden
#nullable disable
    WriteLiteral("</a> ");
#nullable restore
#line (11,193)-(11,202) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
Write(fileSize);

#line default
#line hidden
#nullable disable

    WriteLiteral("\r\n                <a href=\"#\" tabindex=\"1\" class=\"delete\" data-rmhref=\"");
#nullable restore
#line (12,73)-(12,139) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
// The removal URL sits in data-rmhref and href stays "#"; onclick calls removeTemp and returns
// false so the browser does not follow the link.
Write(UrlHelper.Action("RemoveTemporary", "Document", new { id, uniqueId = Model.UniqueUploadId }));

#line default
#line hidden
#nullable disable

    WriteLiteral("\" onclick=\"removeTemp(this); return false;\"><div");
    // The three parts join into "icon-after-text icon-ic_fluent_dismiss_20_regular".
    BeginWriteAttribute("class", " class=\"", 2132, "\"", 2191, 3);
    WriteAttributeValue("", 2140, "icon-after-text", 2140, 15, true);
    WriteAttributeValue(" ", 2155, "icon-ic_fluent_", 2156, 16, true);
    WriteAttributeValue("", 2171, "dismiss_20_regular", 2171, 20, false);
    EndWriteAttribute();
    WriteLiteral("></div></a><br />\r\n            </span>\r\n");
#nullable restore
#line (14,13)-(15,13) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
}
            else
            {

#line default
#line hidden
#nullable disable

    WriteLiteral("            <span>\r\n                <a tabindex=\"1\" download class=\"download\"");
    BeginWriteAttribute("href", " href=\"", 2345, "\"", 2367, 1);
#nullable restore
#line (17,59)-(17,79) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
// The URL serves as both the target and the visible text, and no size is shown for link
// attachments.
WriteAttributeValue("", 2352, streamedDocument.Url, 2352, 15, false);

#line default
#line hidden
#nullable disable
    EndWriteAttribute();
    WriteLiteral(">");
#nullable restore
#line (17,81)-(17,101) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
Write(streamedDocument.Url);

#line default
#line hidden
#nullable disable
    WriteLiteral("</a> ");
#nullable restore
#line (17,104)-(17,130) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
Write(Localization.LinkAttachment);

#line default
#line hidden
#nullable disable

    WriteLiteral("\r\n                <a href=\"#\" tabindex=\"1\" class=\"delete\" data-rmhref=\"");
#nullable restore
#line (18,73)-(18,139) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
Write(UrlHelper.Action("RemoveTemporary", "Document", new { id, uniqueId = Model.UniqueUploadId }));

#line default
#line hidden
#nullable disable

    WriteLiteral("\" onclick=\"removeTemp(this); return false;\"><div");
    BeginWriteAttribute("class", " class=\"", 2635, "\"", 2694, 3);
    WriteAttributeValue("", 2643, "icon-after-text", 2643, 15, true);
    WriteAttributeValue(" ", 2658, "icon-ic_fluent_", 2659, 16, true);
    WriteAttributeValue("", 2674, "dismiss_20_regular", 2674, 20, false);
    EndWriteAttribute();
    WriteLiteral("></div></a>\r\n                <br />\r\n            </span>\r\n");
#nullable restore
#line (22,13)-(23,13) 1 "/Views/Shared/EditorTemplates/TemporaryAttachments.cshtml"
}
        }
        // Closes the documents div and the temporary-attachments div, both opened only inside the
        // Model check.
        WriteLiteral("</div></div>\r\n");
    }

#line default
#line hidden
#nullable disable

    }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// Set through RazorInject before ExecuteAsync runs; Html is typed to AttachmentsModel for
        /// the HiddenFor and IdFor expressions.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.AttachmentsModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
