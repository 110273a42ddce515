/*
 * Builds the admin page that lists applications: it sets the page title and admin layout, then
 * writes an anti-forgery token, the model's grid (rendered through the "Grid" display template
 * with filtering and search on), and a hidden XML file input. The "scripts" section ties the
 * client side to that markup. An ApplicationHelper is created for the grid named by
 * Model.Grid.SafeName, and choosing a file hands it to that helper for upload.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Razor.Internal;
using Microsoft.AspNetCore.Mvc.Rendering;
using Mimerex.WebApp.Models.Admin.Applications;
using Mimerex.WebApp.ViewModels.Admin.Applications;

namespace Mimerex.WebApp.Views.Admin.Applications
{
    internal sealed class Index : RazorPage<ApplicationsViewModel>
    {
        [RazorInject]
        public IHtmlHelper<ApplicationsViewModel> Html { get; private set; }

        public override Task ExecuteAsync()
        {
            ViewBag.Title = Mimerex.WebApp.Resources.Localization.Application;
            Layout = "~/Views/Shared/_LayoutAdmin.cshtml";

            WriteLiteral("\r\n");
            Write(Html.AntiForgeryToken());
            WriteLiteral("\r\n");
            Write(Html.DisplayFor(m => m.Grid, "Grid", new { filter = true, search = true }));
            // The input stays hidden, and the script below finds it by the id "file", so the id
            // must stay in step with that script.
            WriteLiteral("\r\n\r\n<div class=\"hidden\">\r\n    <input id=\"file\" type=\"file\" accept=\".xml\" name=\"file\">\r\n</div>\r\n\r\n");

            DefineSection("scripts", () =>
            {
                WriteLiteral("\r\n    <script language=\"javascript\">\r\n");
                WriteLiteral("        var gridHelper = new ApplicationHelper('");
                Write(Model.Grid.SafeName);
                WriteLiteral("');\r\n\r\n");
                WriteLiteral("        $('#file').change(function (event) {\r\n");
                WriteLiteral("            var files = $('#file')[0].files;\r\n");
                WriteLiteral("            if (files.length > 0) {\r\n");
                WriteLiteral("                gridHelper.uploadApplication(files[0]);\r\n");
                WriteLiteral("            }\r\n\r\n");
                // Clearing the value lets the same file be picked again and still raise change.
                WriteLiteral("            event.target.value = '';\r\n");
                WriteLiteral("        });\r\n\r\n");
                WriteLiteral("        function editApplicationSelectRow(id) {\r\n");
                // The one-time handler is bound before the refresh is started, so it runs once,
                // after the reloaded grid finishes, and then highlights the row with the given id.
                WriteLiteral("            gridHelper.gridSettings.$grid.one('gridLoadCompleted', function () {\r\n");
                WriteLiteral("                gridHelper.gridSettings.$grid.alvaogrid('highlight', id);\r\n");
                WriteLiteral("            });\r\n");
                WriteLiteral("            gridHelper.gridSettings.$grid.alvaogrid('refresh');\r\n");
                WriteLiteral("        }\r\n\r\n");
                WriteLiteral("        $('#");
                // SafeName serves here as the element id, so this handler binds only to an element
                // with that id.
                Write(Model.Grid.SafeName);
                WriteLiteral("').on('unhighlightMultiSelect', function () {\r\n");
                WriteLiteral("            $('.layout_body_detail').detail('close', null);\r\n");
                WriteLiteral("        });\r\n");
                WriteLiteral("    </script>\r\n");
                return Task.CompletedTask;
            });

            return Task.CompletedTask;
        }
    }
}
