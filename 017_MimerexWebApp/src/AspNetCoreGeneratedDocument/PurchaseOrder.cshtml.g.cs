#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_SD_Ticket_PurchaseOrder), @"mvc.1.0.view", @"/Views/SD/Ticket/PurchaseOrder.cshtml")]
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

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/SD/Ticket/PurchaseOrder.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"1dbe6c87c8a79d37b85fef0486f76a13f41014fedb42145eeddd8ed369c10b52", @"/Views/SD/Ticket/PurchaseOrder.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_SD_Ticket_PurchaseOrder : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.SD.Ticket.PurchaseOrderViewModel>
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral("\r\n");
            WriteLiteral("\r\n");
            ViewBag.Title = Mimerex.WebApp.Resources.Localization.PurchaseOrder;

            global::Mimerex.WebApp.ViewModels.SD.Ticket.PurchaseOrderViewModel con = Model;

            string twoColumnsClass = "col-sm-6 col-md-6 no-col-padding form-group two-column-editor mimerex-field";
            string threeColumnsClass = "col-sm-4 col-md-4 no-col-padding form-group mimerex-field";

            con.IsPopup = ViewBag.isPopup != null ? ViewBag.isPopup : Context.Request.Query["Popup"] == "True";

WriteLiteral("\r\n");
#nullable restore
#line 14 "/Views/SD/Ticket/PurchaseOrder.cshtml"

 if (!Model.SettingsComplete)
{

#line default
#line hidden
#nullable disable
WriteLiteral("    <div>\r\n        ");
#nullable restore
#line 17 "/Views/SD/Ticket/PurchaseOrder.cshtml"
   Write(Mimerex.WebApp.Resources.Localization.SetUpOfPageWasNotCompleted);

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 19 "/Views/SD/Ticket/PurchaseOrder.cshtml"
}
else
{

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "/Views/SD/Ticket/PurchaseOrder.cshtml"
 using (Html.BeginForm("Save", "PurchaseOrder", FormMethod.Post, new { @id = "PurchaseOrderForm" }))
{

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "/Views/SD/Ticket/PurchaseOrder.cshtml"
     Write(Html.AntiForgeryToken());

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "/Views/SD/Ticket/PurchaseOrder.cshtml"
     Write(Html.ValidationSummaryBootstrap(true));

#line default
#line hidden
#nullable disable
WriteLiteral("        <div class=\"col-md-12 no-col-padding form-col\">\r\n            <div class=\"col-md-12 no-col-padding form-col purchase-order__header\">\r\n                <div");
BeginWriteAttribute("class", " class=\"", 984, "\"", 1042, 2);
WriteAttributeValue("", 992, twoColumnsClass, 992, 16, false);
WriteAttributeValue(" ", 1008, "purchase-order__header__main-site", 1009, 34, true);
EndWriteAttribute();
WriteLiteral(">\r\n");
#nullable restore
#line 28 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                        
#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                         if (Model.MainSiteLogoId.HasValue)
                        {

#line default
#line hidden
#nullable disable
WriteLiteral("                        <img class=\"purchase-order__header__main-site__logo\"");
BeginWriteAttribute("src", " src=\"", 1201, "\"", 1298, 2);
#nullable restore
#line 30 "/Views/SD/Ticket/PurchaseOrder.cshtml"
WriteAttributeValue("", 1207, Url.DefaultAction("Get", "Document", new { id = Model.MainSiteLogoId, download = false }), 1207, 90, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 1297, ";", 1297, 1, true);
EndWriteAttribute();
WriteLiteral(" />\r\n");
#nullable restore
#line 31 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                        }

#line default
#line hidden
#nullable disable
WriteLiteral("                    <div class=\"purchase-order__header__main-site__title\">\r\n                        ");
#nullable restore
#line 33 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                   Write(Model.MainSiteName);

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                    </div>\r\n\r\n                    <div class=\"purchase-order__header__main-site__address\">\r\n                        ");
#nullable restore
#line 37 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                   Write(Model.MainSiteAddress);

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                    </div>\r\n                </div>\r\n\r\n                <div");
BeginWriteAttribute("class", " class=\"", 1678, "\"", 1731, 2);
WriteAttributeValue("", 1686, twoColumnsClass, 1686, 16, false);
WriteAttributeValue(" ", 1702, "purchase-order__header__info", 1703, 29, true);
EndWriteAttribute();
WriteLiteral(">\r\n                    <div class=\"purchase-order__header__info__title\">\r\n                        ");
#nullable restore
#line 42 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                   Write(Mimerex.WebApp.Resources.Localization.PurchaseOrder);

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                    </div>\r\n\r\n                    <div class=\"purchase-order__header__info__table\">\r\n                        <div class=\"purchase-order__header__info__table__row\">\r\n                            <div class=\"purchase-order__header__info__table__name\">");
#nullable restore
#line 47 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                             Write(Mimerex.WebApp.Resources.Localization.PurchaseOrderNumber);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                            <div class=\"purchase-order__header__info__table__value\">");
#nullable restore
#line 48 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                              Write(Model.TicketId);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                        </div>\r\n                        <div class=\"purchase-order__header__info__table__row\">\r\n                            <div class=\"purchase-order__header__info__table__name\">");
#nullable restore
#line 51 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                             Write(Mimerex.WebApp.Resources.Localization.Name);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                            <div class=\"purchase-order__header__info__table__value\">");
#nullable restore
#line 52 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                              Write(Model.TicketName);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                        </div>\r\n                        <div class=\"purchase-order__header__info__table__row purchase-order__printable-flex\">\r\n                            <div class=\"purchase-order__header__info__table__name\">");
#nullable restore
#line 55 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                             Write(Mimerex.WebApp.Resources.Localization.RequestedBy);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                            <div class=\"purchase-order__header__info__table__value\">");
#nullable restore
#line 56 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                              Write(Model.Requester);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                        </div>\r\n                        <div class=\"purchase-order__header__info__table__row\">\r\n                            <div class=\"purchase-order__header__info__table__name\">");
#nullable restore
#line 59 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                             Write(Mimerex.WebApp.Resources.Localization.RequiredBy);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                            <div class=\"purchase-order__header__info__table__value\">");
#nullable restore
#line 60 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                              Write(Model.RequiredBy.HasValue ? Model.RequiredBy.Value.ToShortDateString() : "");

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                        </div>\r\n                        <div class=\"purchase-order__header__info__table__row purchase-order__printable-flex\">\r\n                            <div class=\"purchase-order__header__info__table__name\">");
#nullable restore
#line 63 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                             Write(Mimerex.WebApp.Resources.Localization.CreatedbyPerson);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                            <div class=\"purchase-order__header__info__table__value\">");
#nullable restore
#line 64 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                              Write(Model.CreatedBy);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                        </div>\r\n                        <div class=\"purchase-order__header__info__table__row purchase-order__printable-flex\">\r\n                            <div class=\"purchase-order__header__info__table__name\">");
#nullable restore
#line 67 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                             Write(Mimerex.WebApp.Resources.Localization.Created);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                            <div class=\"purchase-order__header__info__table__value\">");
#nullable restore
#line 68 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                              Write(Model.Created.HasValue ? Model.Created.Value.ToShortDateString() : "");

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                        </div>\r\n                        <div class=\"purchase-order__header__info__table__row purchase-order__printable-flex\">\r\n                            <div class=\"purchase-order__header__info__table__name\">");
#nullable restore
#line 71 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                             Write(Mimerex.WebApp.Resources.Localization.CostCenter);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                            <div class=\"purchase-order__header__info__table__value\" id=\"CostCenterPrintable\">");
#nullable restore
#line 72 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                     Write(Model.CostCenterList.FirstOrDefault(c => c.Selected)?.Text);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n\r\n            <div class=\"clearBoth purchase-order__addresses\">\r\n                <div class=\"form-group purchase-order__addresses__shipping\">\r\n                    <div class=\"purchase-order__addresses__title\">");
#nullable restore
#line 80 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                              Write(Mimerex.WebApp.Resources.Localization.ShippingAddress);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                    <label>");
#nullable restore
#line 81 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                      Write(Mimerex.WebApp.Resources.Localization.Site);

#line default
#line hidden
#nullable disable
WriteLiteral("</label>\r\n                    <div class=\"purchase-order__addresses__address purchase-order__printable\" id=\"ShippingSiteName\"></div>\r\n                    <select class=\"custom-select form-control purchase-order__unprintable\" id=\"ShippingSite\" tabindex=\"1\" name=\"ShippingSite\" autofocus=\"autofocus\">\r\n");
#nullable restore
#line 84 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                         foreach (var item in Model.SitesList)
                        {

#line default
#line hidden
#nullable disable
WriteLiteral("                            ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "1dbe6c87c8a79d37b85fef0486f76a13f41014fedb42145eeddd8ed369c10b5216854", async() => {
#nullable restore
#line 85 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                            Write(item.Name);

#line default
#line hidden
#nullable disable
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                BeginWriteTagHelperAttribute();
#nullable restore
#line 85 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                          WriteLiteral(item.Id);

#line default
#line hidden
#nullable disable
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
                __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginWriteTagHelperAttribute();
#nullable restore
#line 85 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                Write(item.Address);

#line default
#line hidden
#nullable disable
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __tagHelperExecutionContext.AddHtmlAttribute("data-address", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginWriteTagHelperAttribute();
#nullable restore
#line 85 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                       Write(item.Id);

#line default
#line hidden
#nullable disable
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __tagHelperExecutionContext.AddHtmlAttribute("data-id", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "selected", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 85 "/Views/SD/Ticket/PurchaseOrder.cshtml"
AddHtmlAttributeValue("", 5488, item.Id == Model.ShippingSite ? "selected" : null, 5488, 52, false);

#line default
#line hidden
#nullable disable
                EndAddHtmlAttributeValues(__tagHelperExecutionContext);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
WriteLiteral("\r\n");
#nullable restore
#line 86 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                        }

#line default
#line hidden
#nullable disable
WriteLiteral("                    </select>\r\n                    <div>\r\n                        <label class=\"purchase-order__addresses__label\">");
#nullable restore
#line 89 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                   Write(Mimerex.WebApp.Resources.Localization.Address);

#line default
#line hidden
#nullable disable
WriteLiteral("</label>\r\n                        <div class=\"purchase-order__addresses__address\" id=\"ShippingSiteAddress\">\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n\r\n                <div class=\"form-group purchase-order__addresses__billing\">\r\n                    <div class=\"purchase-order__addresses__title\">");
#nullable restore
#line 96 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                             Write(Mimerex.WebApp.Resources.Localization.BillingAddress);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                    <label>");
#nullable restore
#line 97 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                      Write(Mimerex.WebApp.Resources.Localization.Site);

#line default
#line hidden
#nullable disable
WriteLiteral("</label>\r\n                    <div class=\"purchase-order__addresses__address purchase-order__printable\" id=\"BillingSiteName\"></div>\r\n                    <select class=\"custom-select form-control purchase-order__unprintable\" id=\"BillingSite\" tabindex=\"1\" name=\"BillingSite\" autofocus=\"autofocus\">\r\n");
#nullable restore
#line 100 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                         foreach (var item in Model.SitesList)
                        {

#line default
#line hidden
#nullable disable
WriteLiteral("                            ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "1dbe6c87c8a79d37b85fef0486f76a13f41014fedb42145eeddd8ed369c10b5222281", async() => {
#nullable restore
#line 101 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                            Write(item.Name);

#line default
#line hidden
#nullable disable
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                BeginWriteTagHelperAttribute();
#nullable restore
#line 101 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                          WriteLiteral(item.Id);

#line default
#line hidden
#nullable disable
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
                __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginWriteTagHelperAttribute();
#nullable restore
#line 101 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                Write(item.Address);

#line default
#line hidden
#nullable disable
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __tagHelperExecutionContext.AddHtmlAttribute("data-address", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginWriteTagHelperAttribute();
#nullable restore
#line 101 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                       Write(item.Id);

#line default
#line hidden
#nullable disable
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __tagHelperExecutionContext.AddHtmlAttribute("data-id", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "selected", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 101 "/Views/SD/Ticket/PurchaseOrder.cshtml"
AddHtmlAttributeValue("", 6659, item.Id == Model.BillingSite ? "selected" : null, 6659, 51, false);

#line default
#line hidden
#nullable disable
                EndAddHtmlAttributeValues(__tagHelperExecutionContext);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
WriteLiteral("\r\n");
#nullable restore
#line 102 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                        }

#line default
#line hidden
#nullable disable
WriteLiteral("                    </select>\r\n                    <div>\r\n                        <label class=\"purchase-order__addresses__label\">");
#nullable restore
#line 105 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                   Write(Mimerex.WebApp.Resources.Localization.Address);

#line default
#line hidden
#nullable disable
WriteLiteral("</label>\r\n                        <div class=\"purchase-order__addresses__address\" id=\"BillingSiteAddress\">\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n\r\n                <div class=\"purchase-order__addresses__vendor\">\r\n                    <div class=\"purchase-order__addresses__title purchase-order__printable\">");
#nullable restore
#line 112 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                      Write(Mimerex.WebApp.Resources.Localization.Vendor);

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                    <label class=\"purchase-order__addresses__label purchase-order__printable\">");
#nullable restore
#line 113 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                         Write(Mimerex.WebApp.Resources.Localization.Name);

#line default
#line hidden
#nullable disable
WriteLiteral("</label>\r\n                    <div class=\"purchase-order__addresses__address purchase-order__printable\" id=\"VendorName\"></div>\r\n                    <div");
BeginWriteAttribute("class", " class=\"", 7554, "\"", 7606, 2);
WriteAttributeValue("", 7562, twoColumnsClass, 7562, 16, false);
WriteAttributeValue(" ", 7578, "purchase-order__unprintable", 7579, 28, true);
EndWriteAttribute();
WriteLiteral(">\r\n                        ");
#nullable restore
#line 116 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                   Write(Html.EditorFor(m => m.VendorId, "Device", new { m = Model, label = Mimerex.WebApp.Resources.Localization.Vendor, focus = "autofocus", suggest = Url.DefaultAction("SuggestVendor", "PurchaseOrder") }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                    </div>\r\n\r\n                    <div");
BeginWriteAttribute("class", " class=\"", 7875, "\"", 7900, 2);
WriteAttributeValue("", 7883, twoColumnsClass, 7883, 16, false);
WriteAttributeValue(" ", 7899, "", 7900, 1, true);
EndWriteAttribute();
WriteLiteral(">\r\n                        <div");
BeginWriteAttribute("class", " class=\"", 7932, "\"", 7956, 1);
WriteAttributeValue("", 7940, twoColumnsClass, 7940, 16, false);
EndWriteAttribute();
WriteLiteral(">\r\n                            <label class=\"purchase-order__addresses__label\">");
#nullable restore
#line 120 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                       Write(Mimerex.WebApp.Resources.Localization.Address);

#line default
#line hidden
#nullable disable
WriteLiteral("</label>\r\n                            <div class=\"purchase-order__addresses__address\" id=\"VendorAddress\">\r\n                            </div>\r\n                        </div>\r\n                        <div");
BeginWriteAttribute("class", " class=\"", 8260, "\"", 8284, 1);
WriteAttributeValue("", 8268, twoColumnsClass, 8268, 16, false);
EndWriteAttribute();
WriteLiteral(">\r\n                            <label class=\"purchase-order__addresses__label\">");
#nullable restore
#line 125 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                       Write(Mimerex.WebApp.Resources.Localization.Contact);

#line default
#line hidden
#nullable disable
WriteLiteral("</label>\r\n                            <div class=\"purchase-order__addresses__address\" id=\"VendorContact\">\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n\r\n            <hr />\r\n            <div id=\"VendorSelectedSection\"");
BeginWriteAttribute("class", " class=\"", 8697, "\"", 8743, 1);
#nullable restore
#line 133 "/Views/SD/Ticket/PurchaseOrder.cshtml"
WriteAttributeValue("", 8705, Model.VendorId == 0 ? "hidden" : "", 8705, 38, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(">\r\n                <div class=\"clearBoth  purchase-order__unprintable\">\r\n                    <div");
BeginWriteAttribute("class", " class=\"", 8841, "\"", 8865, 1);
WriteAttributeValue("", 8849, twoColumnsClass, 8849, 16, false);
EndWriteAttribute();
WriteLiteral(">\r\n                        ");
#nullable restore
#line 136 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                   Write(Html.EditorFor(m => m.CategoryId, "Device", new { m = Model, label = Mimerex.WebApp.Resources.Localization.ProductCategory, placeholder = Mimerex.WebApp.Resources.Localization.SelectCategory + " ...", hideLabel = false, focus = "autofocus", suggest = Url.DefaultAction("SuggestCategory", "PurchaseOrder", new { parentId = Model.VendorId }), addClickEvent = true, clickFunctionName = "purchaseOrderHelper.newEntityRedirectFunction(true);", clickText = Mimerex.WebApp.Resources.Localization.NewCategory }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                    </div>\r\n\r\n                    <div");
BeginWriteAttribute("class", " class=\"", 9396, "\"", 9420, 1);
WriteAttributeValue("", 9404, twoColumnsClass, 9404, 16, false);
EndWriteAttribute();
WriteLiteral(">\r\n                        ");
#nullable restore
#line 139 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                   Write(Html.EditorFor(m => m.ProductId, "Device", new { m = Model, label = Mimerex.WebApp.Resources.Localization.Products, placeholder = Mimerex.WebApp.Resources.Localization.SelectProduct + " ...", hideLabel = false, focus = "autofocus", suggest = Url.DefaultAction("SuggestProduct", "PurchaseOrder", new { parentId = Model.VendorId }), addClickEvent = true, clickFunctionName = "purchaseOrderHelper.newEntityRedirectFunction();", clickText = Mimerex.WebApp.Resources.Localization.NewProduct }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                    </div>\r\n                </div>\r\n\r\n                <div class=\"clearBoth\"></div>\r\n\r\n                <table class=\"purchase-order__items\">\r\n                    <thead>\r\n                        <tr>\r\n                            <th class=\"purchase-order__items__header\">");
#nullable restore
#line 147 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                 Write(Mimerex.WebApp.Resources.Localization.Items);

#line default
#line hidden
#nullable disable
WriteLiteral("</th>\r\n                            <th class=\"purchase-order__items__header purchase-order__items__cell__large\">");
#nullable restore
#line 148 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                    Write(Mimerex.WebApp.Resources.Localization.PartNo);

#line default
#line hidden
#nullable disable
WriteLiteral("</th>\r\n                            <th class=\"purchase-order__items__header purchase-order__items__price purchase-order__items__cell__medium\">");
#nullable restore
#line 149 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                              Write(Mimerex.WebApp.Resources.Localization.Price);

#line default
#line hidden
#nullable disable
WriteLiteral("</th>\r\n                            <th class=\"purchase-order__items__header purchase-order__items__cell__small\">");
#nullable restore
#line 150 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                    Write(Mimerex.WebApp.Resources.Localization.Quantity);

#line default
#line hidden
#nullable disable
WriteLiteral("</th>\r\n                            <th class=\"purchase-order__items__header purchase-order__items__cell__amount purchase-order__items__amount purchase-order__items__cell__large\">");
#nullable restore
#line 151 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                                            Write(Mimerex.WebApp.Resources.Localization.Amount);

#line default
#line hidden
#nullable disable
WriteLiteral("</th>\r\n                            <th class=\"purchase-order__items__header purchase-order__unprintable-cell purchase-order__items__cell__small\"></th>\r\n                        </tr>\r\n                    </thead>\r\n                    <tbody id=\"products-table\">\r\n                    </tbody>\r\n                </table>\r\n\r\n                <div class=\"clearBoth\"></div>\r\n\r\n                <div class=\"clearBoth purchase-order__summary\">\r\n                    <div");
BeginWriteAttribute("class", " class=\"", 11271, "\"", 11323, 2);
WriteAttributeValue("", 11279, twoColumnsClass, 11279, 16, false);
WriteAttributeValue(" ", 11295, "purchase-order__unprintable", 11296, 28, true);
EndWriteAttribute();
WriteLiteral(">\r\n                        <div class=\"mimerex-field form-group\">\r\n                            ");
#nullable restore
#line 162 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                       Write(Html.EditorFor(m => m.SubTotal, "DoubleField", new { isReadOnly = true, hideLabel = false, label = Mimerex.WebApp.Resources.Localization.SubTotal, autoNumeric = false }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                            <span class=\"field-validation-valid\" data-valmsg-replace=\"true\" data-valmsg-for=\"SubTotal\">");
#nullable restore
#line 163 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                     Write(Mimerex.WebApp.Resources.Localization.InvalidValue);

#line default
#line hidden
#nullable disable
WriteLiteral("</span>\r\n                        </div>\r\n\r\n                        <div");
BeginWriteAttribute("class", " class=\"", 11784, "\"", 11808, 1);
WriteAttributeValue("", 11792, twoColumnsClass, 11792, 16, false);
EndWriteAttribute();
WriteLiteral(">\r\n                            ");
#nullable restore
#line 166 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                       Write(Html.EditorFor(m => m.SalesTax, "DoubleField", new { isReadOnly = false, label = Mimerex.WebApp.Resources.Localization.SalesTax, autoNumeric = false }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                            <span class=\"field-validation-valid\" data-valmsg-replace=\"true\" data-valmsg-for=\"SalesTax\">");
#nullable restore
#line 167 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                   Write(Mimerex.WebApp.Resources.Localization.InvalidValue);

#line default
#line hidden
#nullable disable
WriteLiteral("</span>\r\n                        </div>\r\n                        <div");
BeginWriteAttribute("class", " class=\"", 12188, "\"", 12212, 1);
WriteAttributeValue("", 12196, twoColumnsClass, 12196, 16, false);
EndWriteAttribute();
WriteLiteral(">\r\n                            ");
#nullable restore
#line 169 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                       Write(Html.EditorFor(m => m.SalesTaxCost, "DoubleField", new { isReadOnly = true, hideLabel = false, label = Mimerex.WebApp.Resources.Localization.SalesTax, autoNumeric = false }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                        </div>\r\n\r\n                        <div class=\"mimerex-field form-group\">\r\n                            ");
#nullable restore
#line 172 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                       Write(Html.EditorFor(m => m.ShippingCost, "DoubleField", new { isReadOnly = false, label = Mimerex.WebApp.Resources.Localization.ShippingCost, autoNumeric = false }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                            <span class=\"field-validation-valid\" data-valmsg-replace=\"true\" data-valmsg-for=\"ShippingCost\">");
#nullable restore
#line 173 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                     Write(Mimerex.WebApp.Resources.Localization.InvalidValue);

#line default
#line hidden
#nullable disable
WriteLiteral("</span>\r\n                        </div>\r\n\r\n                        <div");
BeginWriteAttribute("class", " class=\"", 12885, "\"", 12911, 1);
WriteAttributeValue("", 12893, threeColumnsClass, 12893, 18, false);
EndWriteAttribute();
WriteLiteral(">\r\n                            ");
#nullable restore
#line 176 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                       Write(Html.EditorFor(m => m.TotalCostVendor, "DoubleField", new { isReadOnly = true, hideLabel = false, label = Mimerex.WebApp.Resources.Localization.TotalCost, autoNumeric = false }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                        </div>\r\n\r\n                        <div");
BeginWriteAttribute("class", " class=\"", 13164, "\"", 13230, 2);
WriteAttributeValue("", 13172, threeColumnsClass, 13172, 18, false);
WriteAttributeValue(" ", 13190, "purchase-order__currency__recalculation", 13191, 40, true);
EndWriteAttribute();
WriteLiteral(">\r\n                            ");
#nullable restore
#line 180 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                       Write(Html.EditorFor(m => m.ExchangeRate, "DoubleField", new { isReadOnly = false, label = Mimerex.WebApp.Resources.Localization.ExchangeRate, autoNumeric = false }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                            <span class=\"field-validation-valid\" data-valmsg-replace=\"true\" data-valmsg-for=\"ExchangeRate\">");
#nullable restore
#line 181 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                   Write(Mimerex.WebApp.Resources.Localization.InvalidValue);

#line default
#line hidden
#nullable disable
WriteLiteral("</span>\r\n                        </div>\r\n\r\n                        <div");
BeginWriteAttribute("class", " class=\"", 13624, "\"", 13690, 2);
WriteAttributeValue("", 13632, threeColumnsClass, 13632, 18, false);
WriteAttributeValue(" ", 13650, "purchase-order__currency__recalculation", 13651, 40, true);
EndWriteAttribute();
WriteLiteral(">\r\n                            ");
#nullable restore
#line 184 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                       Write(Html.EditorFor(m => m.TotalCostSite, "DoubleField", new { isReadOnly = true, hideLabel = false, label = Mimerex.WebApp.Resources.Localization.TotalCost, autoNumeric = false }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                        </div>\r\n\r\n                        <div class=\"clearfix\"></div>\r\n                        <div class=\"mimerex-field form-group\">\r\n                            ");
#nullable restore
#line 188 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                       Write(Html.LabelFor(m => m.CostCenterId, Mimerex.WebApp.Resources.Localization.CostCenter));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                            ");
#nullable restore
#line 189 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                       Write(Html.DropDownListFor(m => m.CostCenterId, Model.CostCenterList, new { id = "CostCenterId", @class = "custom-select form-control", m = Model, tabindex = 1 }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                        </div>\r\n                    </div>\r\n\r\n                    <div class=\"purchase-order__printable\">\r\n                        <table class=\"purchase-order__summary__table\">\r\n                            <tr>\r\n                                <td><div class=\"purchase-order__summary__table__name purchase-order__summary__table__cell\" id=\"SubTotalPrintableName\">");
#nullable restore
#line 195 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                           Write(Mimerex.WebApp.Resources.Localization.SubTotal);

#line default
#line hidden
#nullable disable
WriteLiteral("</div></td>\r\n                                <td><div class=\"purchase-order__summary__table__value purchase-order__summary__table__cell\" id=\"SubTotalPrintableValue\">");
#nullable restore
#line 196 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                              Write(Model.SubTotal);

#line default
#line hidden
#nullable disable
WriteLiteral("</div></td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td><div class=\"purchase-order__summary__table__name purchase-order__summary__table__cell\" id=\"SalesTaxPrintableName\">");
#nullable restore
#line 199 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                            Write(Mimerex.WebApp.Resources.Localization.SalesTax);

#line default
#line hidden
#nullable disable
WriteLiteral("</div></td>\r\n                                <td><div class=\"purchase-order__summary__table__value purchase-order__summary__table__cell\" id=\"SalesTaxPrintableValue\">");
#nullable restore
#line 200 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                               Write(Model.SalesTaxCost);

#line default
#line hidden
#nullable disable
WriteLiteral("</div></td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td><div class=\"purchase-order__summary__table__name purchase-order__summary__table__cell\" id=\"ShippingCostPrintableName\">");
#nullable restore
#line 203 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                                Write(Mimerex.WebApp.Resources.Localization.ShippingCost);

#line default
#line hidden
#nullable disable
WriteLiteral("</div></td>\r\n                                <td><div class=\"purchase-order__summary__table__value purchase-order__summary__table__cell\" id=\"ShippingCostPrintableValue\">");
#nullable restore
#line 204 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                                   Write(Model.ShippingCost);

#line default
#line hidden
#nullable disable
WriteLiteral("</div></td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td><div class=\"purchase-order__summary__table__name purchase-order__summary__table__cell\" id=\"TotalCostVendorPrintableName\">");
#nullable restore
#line 207 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                                  Write(Mimerex.WebApp.Resources.Localization.TotalCost);

#line default
#line hidden
#nullable disable
WriteLiteral("</div></td>\r\n                                <td><div class=\"purchase-order__summary__table__value purchase-order__summary__table__cell\" id=\"TotalCostVendorPrintableValue\">");
#nullable restore
#line 208 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                                     Write(Model.TotalCostVendor);

#line default
#line hidden
#nullable disable
WriteLiteral("</div></td>\r\n                            </tr>\r\n                            <tr class=\"purchase-order__summary__table__row\">\r\n                                <td><div class=\"purchase-order__summary__table__name purchase-order__summary__table__cell\" id=\"TotalCostSitePrintableName\">");
#nullable restore
#line 211 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                                  Write(Mimerex.WebApp.Resources.Localization.TotalCost);

#line default
#line hidden
#nullable disable
WriteLiteral("</div></td>\r\n                                <td><div class=\"purchase-order__summary__table__value purchase-order__summary__table__cell\" id=\"TotalCostSitePrintableValue\">");
#nullable restore
#line 212 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                                                     Write(Model.TotalCostSite);

#line default
#line hidden
#nullable disable
WriteLiteral("</div></td>\r\n                            </tr>\r\n                        </table>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n\r\n            <div class=\"clearfix\"></div>\r\n            <div class=\"admin-form-section-area purchase-order__unprintable\">\r\n                <div class=\"form-buttons\">\r\n                    <button tabindex=\"1\" type=\"submit\" class=\"btn btn-primary btn-command\"");
BeginWriteAttribute("value", " value=\"", 17145, "\"", 17153, 0);
EndWriteAttribute();
WriteLiteral(">");
#nullable restore
#line 222 "/Views/SD/Ticket/PurchaseOrder.cshtml"
                                                                                                                     Write(Model.NewPurchaseOrder ? Mimerex.WebApp.Resources.Localization.Create : Mimerex.WebApp.Resources.Localization.Update);

#line default
#line hidden
#nullable disable
WriteLiteral("</button>\r\n                </div>\r\n            </div>\r\n\r\n        </div>\r\n");
#nullable restore
#line 226 "/Views/SD/Ticket/PurchaseOrder.cshtml"
    Write(Html.HiddenFor(m => m.IsPopup));

#line default
#line hidden
#nullable disable
#nullable restore
#line 227 "/Views/SD/Ticket/PurchaseOrder.cshtml"
    Write(Html.HiddenFor(m => m.TicketId));

#line default
#line hidden
#nullable disable
#nullable restore
#line 228 "/Views/SD/Ticket/PurchaseOrder.cshtml"
    Write(Html.HiddenFor(m => m.ProductsJson));

#line default
#line hidden
#nullable disable
#nullable restore
#line 229 "/Views/SD/Ticket/PurchaseOrder.cshtml"
    Write(Html.HiddenFor(m => m.Created));

#line default
#line hidden
#nullable disable
#nullable restore
#line 230 "/Views/SD/Ticket/PurchaseOrder.cshtml"
    Write(Html.HiddenFor(m => m.CreatedById));

#line default
#line hidden
#nullable disable
#nullable restore
#line 231 "/Views/SD/Ticket/PurchaseOrder.cshtml"
    Write(Html.HiddenFor(m => m.ExchangeRateApiKey));

#line default
#line hidden
#nullable disable
#nullable restore
#line 232 "/Views/SD/Ticket/PurchaseOrder.cshtml"
    Write(Html.HiddenFor(m => m.MainSiteCurrency));

#line default
#line hidden
#nullable disable
#nullable restore
#line 233 "/Views/SD/Ticket/PurchaseOrder.cshtml"
    Write(Html.HiddenFor(m => m.Locale));

#line default
#line hidden
#nullable disable
#nullable restore
#line 234 "/Views/SD/Ticket/PurchaseOrder.cshtml"
}

#line default
#line hidden
#nullable disable
#nullable restore
#line 235 "/Views/SD/Ticket/PurchaseOrder.cshtml"
}

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n");
            DefineSection("scripts", async() => {
WriteLiteral("\r\n    <script language=\"javascript\">\r\n        var purchaseOrderHelper = new PurchaseOrderHelper();\r\n    </script>\r\n");
            }
            );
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.ViewModels.SD.Ticket.PurchaseOrderViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
