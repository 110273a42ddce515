#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Ticket__NewTicketFromCatalogColumns), @"mvc.1.0.view", @"/Views/Ticket/_NewTicketFromCatalogColumns.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using System.Text.Encodings.Web;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using global::Mimerex.API.Common;
    using global::Mimerex.WebApp;
    using global::Mimerex.WebApp.Infrastructure;
    using global::Mimerex.WebApp.Models;
    using global::Mimerex.WebApp.Models.Admin.FormEditor;
    using global::Mimerex.WebApp.Models.Database;
    using global::Mimerex.WebApp.Models.Sections.FormEditor;
    using global::Mimerex.WebApp.Models.SD.Ticket;
    using global::Mimerex.WebApp.Resources;
    using global::Mimerex.WebApp.ViewModels;
    using global::Mimerex.WebApp.ViewModels.Admin;
    using global::Mimerex.WebApp.ViewModels.SD;
    using global::Mimerex.WebApp.ViewModels.SD.Ticket;
    using global::Mimerex.WebApp.ViewModels.SD.Ticket.TicketStatusChange;
    using static global::Mimerex.WebApp.Models.Database.tHdSection;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
    /// <summary>
    /// Identifies this page to the Razor runtime by the view path it renders, which is how partial
    /// and view lookups by that path find this class.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Ticket/_NewTicketFromCatalogColumns.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute("Sha256", "2d7ca824613848a6a4f8567b044158b8d0b8be30605fa4e235ced78d3f3da0ce", "/Views/Ticket/_NewTicketFromCatalogColumns.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute("Sha256", "3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", "/Views/_ViewImports.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Ticket__NewTicketFromCatalogColumns : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.SD.Ticket.INewTicketFormViewModel>
    {
        /// <summary>
        /// Execution context of the tag helper currently running. Each Begin on the scope manager
        /// replaces it, and the matching End puts back the context that encloses it, so every Begin
        /// below must be followed by its End.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = null!;
        /// <summary>
        /// One runner per page instance, reused for every partial tag helper run in this page (the
        /// SLA help and the three upload buttons).
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer = null!;
        /// <summary>
        /// Backing field for the scope manager. It stays null until some tag helper first asks for
        /// the manager.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Created lazily on first access. The two delegates let the manager open and close
                // the buffered writing scope in which a tag helper's child content is captured, so
                // pages with no tag helper never build it.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Shared slot for the partial tag helper. Each invocation overwrites it with a fresh
        /// instance from CreateTagHelper before setting Name and ViewData, so no settings carry
        /// over between invocations.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        /// <summary>
        /// Name attribute that selects the _AsyncLinkButton partial. It is reused by the approver,
        /// requester and new-ticket attachment upload buttons.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", (object) "_AsyncLinkButton", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Name attribute that selects the _Help partial. It is used only by the SLA field's help
        /// toggle.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", (object) "_Help", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        /// <summary>
        /// Properties marked RazorInject are filled by the view activator before ExecuteAsync runs.
        /// Url builds the search, detail and hidden-field links below, and Html builds the editors,
        /// labels, drop-downs and validation messages.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = null!;
        /// <summary>
        /// Used for every Url.DefaultAction call in this page: person and SLA suggestions, SLA
        /// detail, and the internal target lookup.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = null!;
        /// <summary>
        /// Typed to the interface, so lambdas such as m =&gt; m.Priority bind directly, while
        /// members of concrete models need casts inside the lambda.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Mimerex.WebApp.ViewModels.SD.Ticket.INewTicketFormViewModel> Html { get; private set; } = null!;
        /// <summary>
        /// Writes the fragment in a fixed order: sections, then the optional record-ticket others
        /// block, then the hidden ColumnsJson field. RenderItems and RenderLiRequestCustomer are
        /// declared near the end of this body, yet they can be called from the start, because C#
        /// local functions are in scope throughout their enclosing block.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 3 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
  
    // Captured by RenderItems. It stays true only until the first tHdTicketCust column is drawn,
    // so exactly that first custom column on the whole page gets useInvalidFormat = true.
    bool useInvalidFormat = true;
    // Marker class placed on every field wrapper that carries a data-element descriptor, and also
    // on collapsible sections and text blocks.
    string elementClass = "new-ticket-form-element";
    // Read once here and passed to the Objects case's editor as NameFieldName.
    string objectsFieldName = Model.ObjectsFieldName;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 10 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
 // Sections are written in the order the model yields them.
 foreach (var formSection in Model.Sections)
{
    // A section with no items writes nothing at all, not even its header, so an empty section
    // leaves no trace in the page.
    if (formSection.Items.Any())
    {
        // StaticColumns sections skip the header and the collapsible area and put their items
        // straight into the surrounding flow, without a wrapper div or descriptor.
        if (formSection.StaticColumns)
        {
            await RenderItems(formSection.Items);
        }
        else
        {
            // The same string is used as the div id and as the descriptor's id_TableAndColumnName.
            // For example, a section with id 12 yields formSection12 for both.
            string id = "formSection" + formSection.id;

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div");
            // The section wrapper gets the form-section class followed by elementClass, separated
            // by a space.
            BeginWriteAttribute("class", " class=\"", 3207, "\"", 3241, 2);
            WriteAttributeValue("", 3215, "form-section", 3215, 12, true);
#nullable restore
#line 21 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue(" ", 3227, elementClass, 3228, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("id", " id=\"", 3242, "\"", 3260, 1);
#nullable restore
#line 21 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 3247, id, 3247, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 21 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                // JSON placed inside a double-quoted attribute. The
                                                                // kind name formSection marks a section container,
                                                                // and it is never required.
                                                                Write(JsonHelper.Encode(new { name = "formSection", id_TableAndColumnName = id, required = false }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n                <div class=\"form-section-name\"><span class=\"form-section-name-text\">");
#nullable restore
#line 22 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                              // Write HTML-encodes the section name, so markup in
                                                                              // a name shows as text.
                                                                              Write(formSection.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span><div");
            BeginWriteAttribute("class", " class=\"", 3483, "\"", 3618, 4);
            WriteAttributeValue("", 3491, "admin-form-section-arrow", 3491, 24, true);
            WriteAttributeValue(" ", 3515, "icon-ic_fluent_", 3516, 16, true);
#nullable restore
#line 22 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
// The arrow glyph matches the starting state: chevron up for an expanded section, chevron down for
// a collapsed one.
WriteAttributeValue("", 3531, formSection.Expand ? "chevron_double_up_20_regular" : "chevron_double_down_20_regular", 3531, 86, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 3617, "", 3618, 1, true);
            EndWriteAttribute();
            WriteLiteral("></div></div>\r\n                <div class=\"clearfix\"></div>\r\n                <div class=\"admin-form-section-area\" ");
#nullable restore
#line 24 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                // A collapsed section's item area starts hidden
                                                // through an unquoted style attribute. An expanded
                                                // one gets no style, so the arrow and the area
                                                // always start in agreement.
                                                Write(formSection.Expand ? "" : "style=display:none");

#line default
#line hidden
#nullable disable
            WriteLiteral(">\r\n");
#nullable restore
#line 25 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                // Items go inside the collapsible area, so hiding the area hides every field of
                // the section together.
                await RenderItems(formSection.Items);

#line default
#line hidden
#nullable disable
            // Closes the area and then the section wrapper, in that order.
            WriteLiteral("                </div>\r\n            </div>\r\n");
#nullable restore
#line 27 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
        }
    }
}

// Only record-ticket models get the others block. Every other model goes straight on to the
// ColumnsJson check.
var isRecord = Model is RecordTicketViewModel;
if (isRecord)
{
    // Cast once so the block can read record-only members such as ShowOtherSection,
    // AvailableActKinds and IsRequesterOnly.
    RecordTicketViewModel viewModel = (RecordTicketViewModel)Model;

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div");
            BeginWriteAttribute("class", " class=\"", 788, "\"", 894, 3);
            WriteAttributeValue("", 796, "form-section", 796, 12, true);
#nullable restore
#line 37 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue(" ", 808, "form-section-other", 809, 19, true);
// When ShowOtherSection is false, the block gets the no-items class and, through the style written
// next, display:none. When it is true, it gets neither the class nor the hiding.
WriteAttributeValue(" ", 827, viewModel.ShowOtherSection ? "" : "form-section-other-no-items", 828, 66, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("style", " style=\"", 895, "\"", 960, 2);
            WriteAttributeValue("", 903, "display:", 903, 8, true);
#nullable restore
#line 37 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
// Reads the same flag as the class above, so the visibility and the no-items marker always agree.
WriteAttributeValue(" ", 911, viewModel.ShowOtherSection ? "block" : "none", 912, 48, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n        <div class=\"form-section-name\">");
#nullable restore
#line 38 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                  // The header label comes from the localized OthersColumns text.
                                  Write(Localization.OthersColumns);

#line default
#line hidden
#nullable disable
            WriteLiteral("<div");
            BeginWriteAttribute("class", " class=\"", 1034, "\"", 1114, 3);
            WriteAttributeValue("", 1042, "admin-form-section-arrow", 1042, 24, true);
            WriteAttributeValue(" ", 1066, "icon-ic_fluent_", 1067, 16, true);
            // Unlike ordinary sections, the others header always shows the down chevron, and the
            // area below always starts hidden. This block is therefore collapsed on first render
            // whatever it contains.
            WriteAttributeValue("", 1082, "chevron_double_down_20_regular", 1082, 32, false);
            EndWriteAttribute();
            WriteLiteral("></div></div>\r\n        <div class=\"clearfix\"></div>\r\n        <div class=\"admin-form-section-area\" style=\"display:none\">\r\n            <div class=\"clearfix\"></div>\r\n");
#nullable restore
#line 42 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
        // SLA-typed columns come first and keep the order the model yields. The system and other
        // columns below are sorted by DbColumn.nOrder.
        await RenderItems(Model.Columns.Where(c => c.ColumnType == FormColumnType.SLA));

#line default
#line hidden
#nullable disable
            // The starting act kind group is always written hidden. It is shown as mandatory by
            // the literal asterisk after its label and by Required = 1 on the drop-down.
            WriteLiteral("            <div id=\"starting-actkind\" class=\"col-sm-6 col-md-6 no-col-padding form-group\" style=\"display: none\">\r\n                ");
#nullable restore
#line 44 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // The lambda casts to RecordTicketViewModel, so the label, drop-down and validation
           // message all bind to the record model's StartingActKind field name.
           Write(Html.LabelFor(m => ((RecordTicketViewModel)m).StartingActKind));

#line default
#line hidden
#nullable disable
            WriteLiteral(" *\r\n                ");
#nullable restore
#line 45 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // Drop-down with the fixed element id kinds, filled from AvailableActKinds and showing
           // the localized ChooseActKind placeholder text.
           Write(Html.DropDownListFor(m => ((RecordTicketViewModel)m).StartingActKind, viewModel.AvailableActKinds, new { id = "kinds", @class = "custom-select form-control", placeholder = Localization.ChooseActKind, Required = 1 }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 46 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.ValidationMessageFor(m => ((RecordTicketViewModel)m).StartingActKind));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n            <div class=\"clearfix\"></div>\r\n");
#nullable restore
#line 49 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
        // System columns are sorted ascending by nOrder. RenderItems still applies its Column and
        // Order row logic to the sorted sequence.
        await RenderItems(Model.Columns.Where(c => c.ColumnType == FormColumnType.System).OrderBy(c => c.DbColumn.nOrder));
         // Checks every column in Model.Columns, of any column type, for sColumn Objects. The
         // editor below is written only when none has that name.
         if (!Model.Columns.Any(c => c.DbColumn.sColumn == "Objects"))
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 52 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
       // This editor is written without a data-element wrapper and without a Required flag. The
       // Objects case in RenderItems adds both.
       Write(Html.EditorFor(m => ((NewTicketViewModel)m).Objects, "Objects", new { NewTicketFormViewModel = Model, useInvalidFormat = true }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 52 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                                                                  
        }
        // Requester-only viewers never get the Others columns. Other viewers get them only when at
        // least one column has that type.
        if (!viewModel.IsRequesterOnly)
        {
            if (Model.Columns.Any(c => c.ColumnType == FormColumnType.Others))
            {
                // Others columns are ordered by nOrder, like the system columns.
                await RenderItems(Model.Columns.Where(c => c.ColumnType == FormColumnType.Others).OrderBy(c => c.DbColumn.nOrder));
            }
        }

#line default
#line hidden
#nullable disable
            // Closes the area and the others block that were opened above.
            WriteLiteral("        </div>\r\n    </div>\r\n");
#nullable restore
#line 62 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
        
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 65 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
// Only a NewTicketViewModel carries ColumnsJson, so other models write no hidden field here.
if (Model is NewTicketViewModel)
{
    Write(Html.HiddenFor(m => ((NewTicketViewModel)m).ColumnsJson));
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");

            // Writes a sequence of form items with two-column row handling and writes nothing for
            // a null or empty sequence. Column 0 marks a left item and Column 1 a right item;
            // other Column values take no part in the row logic. Example: left A order 5, right B
            // order 5, right C order 6 gives clear, A, B, clear, then clear, empty left cell, C.
            async global::System.Threading.Tasks.Task RenderItems(IEnumerable<ItemModel> items)
            {
                if (items != null && items.Any())
                {
                    // Grid classes for a half-width cell. They are shared by the empty placeholder
                    // and by most built-in fields.
                    var twoColumnsClass = "col-sm-6 col-md-6 no-col-padding form-group";
                    // -1 means no left item has been seen yet. A right item before any left item
                    // therefore gets a placeholder, unless its Order is itself -1.
                    int previousGroupOrder = -1;
                    foreach (var item in items)
                    {
                        // A left item always opens a new row and becomes the reference Order for
                        // the right items that follow.
                        if (item.Column == 0)
                        {
            WriteLiteral("                <div class=\"clearBoth\"></div>\r\n");
#nullable restore
#line 81 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                            previousGroupOrder = item.Order;
                        }
                        // A right item with no matching left partner closes the current row and
                        // writes an empty half-width cell, so the item lands in the right half.
                        if (item.Column == 1 && previousGroupOrder != item.Order)
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"clearBoth\"></div>\r\n                <div");
            BeginWriteAttribute("class", " class=\"", 4605, "\"", 4629, 1);
#nullable restore
#line 84 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 4613, twoColumnsClass, 4613, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line 85 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                        }
                        if (item is TextBlockModel)
                        {
                            // Text blocks are written synchronously by the nested RenderTextBlock.
                            // They skip the trailing row-close check, which applies only to
                            // columns.
                            RenderTextBlock((TextBlockModel)item);
                        }
                        if (item is NewTicketFormColumnExtended)
                        {
                            NewTicketFormColumnExtended column = item as NewTicketFormColumnExtended;
                            // Copied from the column so a case can pass the same flag to both its
                            // descriptor and its editor. Several cases ignore it and fix required
                            // to true or false.
                            bool required = column.Required;
                            // The table name picks the path: tHdTicket columns go to a switch on
                            // sColumn, tHdTicketCust columns go to the custom editor, and any
                            // other table writes only the row dividers. A tHdTicket column that
                            // matches no case also writes nothing of its own.
                            if ("tHdTicket".Equals(column.DbColumn.sTable))
                            {
                                switch (column.DbColumn.sColumn)
                                {
                                    // Drawn only for NewTicketViewModel. The wrapper's visibility
                                    // follows ShowRequestedFor and the person picker's follows
                                    // RequestedForEnabled, so the picker starts visible only when
                                    // both are true.
                                    case "RequestedForPersonId":
                                        if (Model is NewTicketViewModel)
                                        {
                                            // Render section "requested for":

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div id=\"requested-for-wrapper\"");
            BeginWriteAttribute("style", " style=\"", 10063, "\"", 10119, 2);
            WriteAttributeValue("", 10071, "display:", 10071, 8, true);
#nullable restore
#line 95 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 10079, ((NewTicketViewModel)Model).ShowRequestedFor ? "block" : "none", 10079, 40, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <div class=\"form-group\">\r\n                ");
#nullable restore
#line 97 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // BoolField checkbox bound to RequestedForEnabled, with an info popup. Its value
           // decides whether the picker below starts visible.
           Write(Html.EditorFor(x => ((NewTicketViewModel)x).RequestedForEnabled, "BoolField", new { LabelText = Localization.RequestedForLong + ":", InfoMessage = Localization.RequestedForNewTicketFormHintInfo, ShowInfoPopup = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 10418, "\"", 10464, 3);
            WriteAttributeValue("", 10426, "form-group", 10426, 10, true);
            WriteAttributeValue(" ", 10436, "requested-for", 10437, 14, true);
#nullable restore
#line 99 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue(" ", 10450, elementClass, 10451, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 99 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                             // This descriptor has no required key, unlike most
                                                             // fields on the form.
                                                             Write(JsonHelper.Encode(new { name = "requestedFor", id_TableAndColumnName = "tHdTicket.RequestedForPersonId" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("style", " style=\"", 10577, "\"", 10636, 2);
            WriteAttributeValue("", 10585, "display:", 10585, 8, true);
#nullable restore
#line 99 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 10593, ((NewTicketViewModel)Model).RequestedForEnabled ? "block" : "none", 10593, 43, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                ");
#nullable restore
#line 100 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // The person picker searches through the Person controller's SuggestRequestedFor
           // action, with email suggestions turned off. The current user person id, section id and
           // requester account id are sent as additional data.
           Write(Html.EditorFor(x => ((NewTicketViewModel)x).RequestedForSuggestionHelper, "Person", new { SuggestForEmail = false,
                    SearchAction = Url.DefaultAction("SuggestRequestedFor", "Person"),
                    AdditionalData = new { PersonId = ((NewTicketViewModel)Model).liHdTicketUserPersonId, SectionId = ((NewTicketViewModel)Model).liHdTicketHdSectionId, AccountId = ((NewTicketViewModel)Model).RequesterAccountId } }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n        </div>\r\n");
#nullable restore
#line 106 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        }
                                        break;
                                    // The ticket name field is always required and autofocused,
                                    // for NewTicketViewModel only. column.Required is not read
                                    // here.
                                    case "sHdTicket":
                                        if (Model is NewTicketViewModel)
                                        {
                                            // Render section "NEW TICKET NAME"

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 11072, "\"", 11104, 2);
            WriteAttributeValue("", 11080, "form-group", 11080, 10, true);
#nullable restore
#line 108 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue(" ", 11090, elementClass, 11091, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 108 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                             // Required is fixed to true, and the localized
                                                             // FillInThisField text is given as the message for
                                                             // that rule.
                                                             Write(JsonHelper.Encode(new { name = "string", id_TableAndColumnName = "tHdTicket.sHdTicket", required = true, requiredRuleMessage = Localization.FillInThisField }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 109 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.EditorFor(x => ((NewTicketViewModel)x).sHdTicket, "StringField", new { dataAutoFocus = "autofocus", LabelText = Localization.RequestName, Required = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 111 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        }
                                        break;
                                    // The description uses the html descriptor kind and an
                                    // attachment-capable editor. It is drawn for
                                    // NewTicketViewModel only.
                                    case "@Description":
                                        if (Model is NewTicketViewModel)
                                        {
                                            // Render section "NEW TICKET DESCRIPTION"

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 11561, "\"", 11603, 3);
            WriteAttributeValue("", 11569, "form-group", 11569, 10, true);
            // clearBoth makes the description start on its own full row, whatever item came before
            // it.
            WriteAttributeValue(" ", 11579, "clearBoth", 11580, 10, true);
#nullable restore
#line 113 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue(" ", 11589, elementClass, 11590, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 113 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                Write(JsonHelper.Encode(new { name = "html", id_TableAndColumnName = "tHdTicket.@Description", required = false }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 114 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // checkAttLimit is true only when TotalSizeLimitKb is positive, so a limit of 0 or less
           // sends false. A minRows of 20 and the model's UniqueUploadId and
           // CustomDescriptionFieldName are passed along with it.
           Write(Html.EditorFor(x => ((NewTicketViewModel)x).RequestDescription, "StringField", new { cssClass = "form-control", hasAttachments = true, showHelper = true, uploadId = ((NewTicketViewModel)Model).UniqueUploadId, minRows = 20, checkAttLimit = DbProperty.TotalSizeLimitKb > 0, customDescriptionFieldName = ((NewTicketViewModel)Model).CustomDescriptionFieldName }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 116 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        }
                                        break;
                                    // The attachments block lives in its own local function, which
                                    // tests for NewTicketViewModel again before writing.
                                    case "@Attachments":
                                        if (Model is NewTicketViewModel)
                                        {
                                            // Render section "NEW TICKET ATTACHMENTS"
                                            await RenderLiRequestCustomer();
                                        }
                                        break;
                                    // SLA, for NewTicketViewModel only. The wrapper always carries
                                    // the required-field class, while the descriptor and the
                                    // editor take column.Required.
                                    case "liHdTicketSlaId":
                                        if (Model is NewTicketViewModel)
                                        {
                                            // Render section "SLA"

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 13800, "\"", 13853, 3);
            WriteAttributeValue("", 13808, twoColumnsClass, 13808, 16, false);
            WriteAttributeValue(" ", 13824, "required-field", 13825, 15, true);
#nullable restore
#line 148 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue(" ", 13839, elementClass, 13840, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 148 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                       Write(JsonHelper.Encode(new { name = "sla", id_TableAndColumnName = "tHdTicket.liHdTicketSlaId", required = required, requiredRuleMessage = Localization.FillInThisField }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 149 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.LabelFor(x => ((NewTicketViewModel)x).liHdTicketSlaId));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            ");
            // Runs the _Help partial as a self-closing tag. The steps are: open a scope, create
            // and register the helper, set its name and view data, run it, fill default content if
            // untouched, write the output, then close the scope.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "2d7ca824613848a6a4f8567b044158b8d0b8be30605fa4e235ced78d3f3da0ce41047", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            // A new dictionary built from the page's ViewData carries helpTitle and onclick to the
            // partial without setting those keys on this page's ViewData.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData){
            {"helpTitle", Localization.SlaColumnDescription},
            {"onclick", "ShowOrHideColumnDesription(this); return false;"}
            };
            // Records the view data as a tag helper attribute, so it is part of the execution
            // context the runner sees.
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no tag helper changed the content, the tag's own child content is rendered. Here
            // that body is empty.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Must pair with the Begin above. It hands back the enclosing context, which is null
            // at the top level of this page.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n            ");
#nullable restore
#line 156 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // SLA suggestions come from the Sla controller's SuggestPersonSection action, filtered
           // by user person and section. The required flag also travels with the search in
           // AdditionalData.
           Write(Html.EditorFor(x => ((NewTicketViewModel)x).liHdTicketSlaId, "Sla", new { SearchAction = Url.DefaultAction("SuggestPersonSection", "Sla"),
                    AdditionalData = new { personId = ((NewTicketViewModel)Model).liHdTicketUserPersonId, sectionId = ((NewTicketViewModel)Model).liHdTicketHdSectionId, required = required } }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <span class=\"help-block column-description\">\r\n                ");
#nullable restore
#line 159 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // The help-block span holds the localized SLA description text, and the help partial
           // above shows or hides it.
           Write(Localization.SlaColumnDescription);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                <a class=\"dont-show-shimmer\" tabindex=\"1\"");
            BeginWriteAttribute("style", " style=\"", 14736, "\"", 14792, 1);
#nullable restore
#line 160 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
// The description link is hidden when no SLA is chosen, that is when liHdTicketSlaId is below 1.
// With id 7 it is shown and points to the Sla Detail action for id 7.
WriteAttributeValue("", 14744, ((NewTicketViewModel)Model).liHdTicketSlaId < 1 ? "display: none;" : "", 14744, 48, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" id=\"SlaDescription\"");
            BeginWriteAttribute("href", " href=\"", 14813, "\"", 14887, 1);
#nullable restore
#line 160 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 14820, Url.DefaultAction("Detail", "Sla", new { id = ((NewTicketViewModel)Model).liHdTicketSlaId }), 14820, 67, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-type=\"detail-selectedValue\" target=\"_blank\">\r\n                    ");
#nullable restore
#line 161 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
               Write(Localization.ShowSlaDescription);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </a>\r\n            </span>\r\n            ");
#nullable restore
#line 164 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.ValidationMessageFor(x => ((NewTicketViewModel)x).liHdTicketSlaId));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 166 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        }
                                        break;
                                    // nameof yields the property name, so this case matches an
                                    // sColumn of RelatedAccountId. This case and the device code,
                                    // Priority, Impact, Urgency and Objects cases have no model
                                    // type test and render for every INewTicketFormViewModel.
                                    case nameof(Model.RelatedAccountId):

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 15231, "\"", 15269, 2);
#nullable restore
#line 168 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 15239, twoColumnsClass, 15239, 16, false);
WriteAttributeValue(" ", 15255, elementClass, 15256, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 168 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                      Write(JsonHelper.Encode(new { name = "account", id_TableAndColumnName = "tHdTicket.RelatedAccountId", required = required, requiredRuleMessage = Localization.FillInThisField }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 169 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // The account editor also receives the whole model as NewTicketFormViewModel, together
           // with the column's required flag.
           Write(Html.EditorFor(m => m.RelatedAccountId, "Account", new { LabelText = Localization.RelatedAccount, NewTicketFormViewModel = Model, Required = required }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 171 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        break;
                                    // Device code is a half-width string field that follows
                                    // column.Required in both its descriptor and its editor.
                                    case nameof(Model.sHdTicketDeviceCode):

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 15704, "\"", 15742, 2);
#nullable restore
#line 173 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 15712, twoColumnsClass, 15712, 16, false);
WriteAttributeValue(" ", 15728, elementClass, 15729, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 173 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                       Write(JsonHelper.Encode(new { name = "string", id_TableAndColumnName = "tHdTicket.sHdTicketDeviceCode", required = required, requiredRuleMessage = Localization.FillInThisField }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 174 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.EditorFor(m => m.sHdTicketDeviceCode, "StringField", new { LabelText = Localization.DeviceCode, cssClass = "form-control", NewTicketFormViewModel = Model, Required = required }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 176 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        break;
                                    // Priority, Impact and Urgency are half-width drop-downs whose
                                    // descriptors fix required to false. Each is filled from the
                                    // model's matching list and given sortMode 1.
                                    case nameof(Model.Priority):

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 16184, "\"", 16222, 2);
#nullable restore
#line 178 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 16192, twoColumnsClass, 16192, 16, false);
WriteAttributeValue(" ", 16208, elementClass, 16209, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 178 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                      Write(JsonHelper.Encode(new { name = "dropdown", id_TableAndColumnName = "tHdTicket.Priority", required = false }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 179 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // Html.Label with the localized caption, followed by a line break, comes before the
           // drop-down.
           Write(Html.Label(Localization.Priority));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <br>\r\n            ");
#nullable restore
#line 181 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.DropDownListFor(m => m.Priority, Model.PriorityList, new { cssClass = "custom-select form-control", sortMode = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 183 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        break;
                                    case nameof(Model.Impact):

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 16626, "\"", 16664, 2);
#nullable restore
#line 185 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 16634, twoColumnsClass, 16634, 16, false);
WriteAttributeValue(" ", 16650, elementClass, 16651, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 185 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                      Write(JsonHelper.Encode(new { name = "dropdown", id_TableAndColumnName = "tHdTicket.Impact", required = false }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 186 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.Label(Localization.Impact));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <br>\r\n            ");
#nullable restore
#line 188 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.DropDownListFor(m => m.Impact, Model.ImpactList, new { cssClass = "custom-select form-control", sortMode = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 190 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        break;
                                    case nameof(Model.Urgency):

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 17061, "\"", 17099, 2);
#nullable restore
#line 192 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 17069, twoColumnsClass, 17069, 16, false);
WriteAttributeValue(" ", 17085, elementClass, 17086, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 192 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                      Write(JsonHelper.Encode(new { name = "dropdown", id_TableAndColumnName = "tHdTicket.Urgency", required = false }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 193 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.Label(Localization.Urgency));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <br>\r\n            ");
#nullable restore
#line 195 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.DropDownListFor(m => m.Urgency, Model.UrgencyList, new { cssClass = "custom-select form-control", sortMode = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 197 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        break;
                                    // Objects spans a full form-group instead of a half cell and
                                    // passes objectsFieldName as NameFieldName. Its validation
                                    // message is looked up by the plain key Objects.
                                    case nameof(Model.Objects):

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 17491, "\"", 17523, 2);
            WriteAttributeValue("", 17499, "form-group", 17499, 10, true);
#nullable restore
#line 199 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue(" ", 17509, elementClass, 17510, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 199 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                       Write(JsonHelper.Encode(new { name = "objects", id_TableAndColumnName = "tHdTicket.Objects", required = required, requiredRuleMessage = Localization.FillInThisField }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 200 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.EditorFor(m => m.Objects, "Objects", new { NewTicketFormViewModel = Model, Required = required, useInvalidFormat = true, NameFieldName = objectsFieldName }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            ");
#nullable restore
#line 201 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.ValidationMessage("Objects"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 203 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        break;
                                    // Deadline, InternalTarget, Group and Order are drawn only for
                                    // a RequiredColumnsModel and bind through casts to it. For any
                                    // other model these columns write nothing.
                                    case "dHdTicketDeadline":
                                        if (Model is RequiredColumnsModel)
                                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 18070, "\"", 18108, 2);
#nullable restore
#line 206 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 18078, twoColumnsClass, 18078, 16, false);
WriteAttributeValue(" ", 18094, elementClass, 18095, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 206 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                      Write(JsonHelper.Encode(new { name = "dateTime", id_TableAndColumnName = "tHdTicket.dHdTicketDeadline", required = required, requiredRuleMessage = Localization.FillInThisField }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 207 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // DateTimeField editor on RequiredColumnsModel.Deadline, with a validation message
           // bound to the same cast expression.
           Write(Html.EditorFor(m => ((RequiredColumnsModel)m).Deadline, "DateTimeField", new { LabelText = Localization.Deadline, Required = required }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            ");
#nullable restore
#line 208 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.ValidationMessageFor(m => ((RequiredColumnsModel)m).Deadline));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 210 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        }
                                        break;
                                    case "InternalTarget":
                                        if (Model is RequiredColumnsModel)
                                        {
                                            // Render section "InternalTarget"
                                            Write(Html.Hidden("InternalTargetUrl", Url.DefaultAction("GetLocalizedInternalTarget", "Ticket")));

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 18800, "\"", 18838, 2);
#nullable restore
#line 213 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 18808, twoColumnsClass, 18808, 16, false);
WriteAttributeValue(" ", 18824, elementClass, 18825, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 213 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                      Write(JsonHelper.Encode(new { name = "internalTarget", id_TableAndColumnName = "tHdTicket.InternalTarget", required = required, requiredRuleMessage = Localization.FillInThisField }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 214 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.EditorFor(m => ((RequiredColumnsModel)m).InternalTarget, "InternalTarget", new { LabelText = Localization.InternalTarget, cssClass = "form-control", NewTicketFormViewModel = Model, Required = required }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            ");
#nullable restore
#line 215 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // The validation message is attached to InternalTarget.Name rather than to
           // InternalTarget itself.
           Write(Html.ValidationMessageFor(m => ((RequiredColumnsModel)m).InternalTarget.Name));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 217 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        }
                                        break;
                                    case "sHdTicketGroup":
                                        if (Model is RequiredColumnsModel)
                                        {
                                            // Render section "Group"

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 19490, "\"", 19528, 2);
#nullable restore
#line 220 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 19498, twoColumnsClass, 19498, 16, false);
WriteAttributeValue(" ", 19514, elementClass, 19515, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 220 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                      Write(JsonHelper.Encode(new { name = "string", id_TableAndColumnName = "tHdTicket.sHdTicketGroup", required = required, requiredRuleMessage = Localization.FillInThisField }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 221 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // The group is a plain string field with the localized Group label and the column's
           // required flag.
           Write(Html.EditorFor(m => ((RequiredColumnsModel)m).sHdTicketGroup, "StringField", new { LabelText = Localization.Group, cssClass = "form-control", NewTicketFormViewModel = Model, Required = required }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 223 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        }
                                        break;
                                    case "iHdTicketSolverOrder":
                                        if (Model is RequiredColumnsModel)
                                        {
                                            // Render section "Order"

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 20074, "\"", 20112, 2);
#nullable restore
#line 226 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 20082, twoColumnsClass, 20082, 16, false);
WriteAttributeValue(" ", 20098, elementClass, 20099, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 226 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                      Write(JsonHelper.Encode(new { name = "number", id_TableAndColumnName = "tHdTicket.iHdTicketSolverOrder", required = required, requiredRuleMessage = Localization.FillInThisField }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 227 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // The solver order uses the number descriptor kind and a NumberField editor with input
           // type number.
           Write(Html.EditorFor(m => ((RequiredColumnsModel)m).iHdTicketSolverOrder, "NumberField", new { type = "number", LabelText = Localization.Order, cssClass = "form-control", NewTicketFormViewModel = Model, Required = required }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 229 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        }
                                        break;
                                    // Approver comment, for ITicketStateCommentsViewModel only. It
                                    // writes a full-width block with a required html editor, an
                                    // attachments list, an upload button and a preview link, and
                                    // required is fixed to true.
                                    case "@CommentForApprover":
                                        if (Model is ITicketStateCommentsViewModel)
                                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"col-sm-12 no-col-padding form-group\">\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 22956, "\"", 22988, 2);
            WriteAttributeValue("", 22964, "form-group", 22964, 10, true);
#nullable restore
#line 233 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue(" ", 22974, elementClass, 22975, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 233 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                   Write(JsonHelper.Encode(new { name = "html", id_TableAndColumnName = "tHdTicket.@CommentForApprover", required = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n                ");
#nullable restore
#line 234 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // The editor gets UniqueUploadIdForApproval as its upload id and a minRows of 20.
           // checkAttLimit follows the same positive-limit test as the description field.
           Write(Html.EditorFor(x => ((ITicketStateCommentsViewModel)x).ApprovalNotice, "StringField", new { cssClass = "form-control", Required = true, uploadId = ((ITicketStateCommentsViewModel)Model).UniqueUploadIdForApproval, minRows = 20, checkAttLimit = DbProperty.TotalSizeLimitKb > 0 }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 235 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.ValidationMessageFor(x => ((ITicketStateCommentsViewModel)x).ApprovalNotice));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n            <div class=\"form-group\">\r\n                <label>");
#nullable restore
#line 237 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                  Write(Localization.Attachments);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                <div");
            BeginWriteAttribute("class", " class=\"", 23604, "\"", 23612, 0);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div class=\"documents temporary\" data-parent-id=\"upload-");
#nullable restore
#line 238 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                // data-parent-id upload-{ticket id} matches the id
                                                                                // given to the _AsyncLinkButton partial below, so
                                                                                // the documents container and its upload button
                                                                                // share one key. For example, ticket 42 gives
                                                                                // upload-42 on both.
                                                                                Write(((ITicketStateCommentsViewModel)Model).Ticket.iHdTicketId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n                        ");
#nullable restore
#line 239 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                   // The temporary attachments list is bound to AttachmentsForApproval, and its
                   // CheckAttLimit uses the same positive-limit test.
                   Write(Html.EditorFor(x => ((ITicketStateCommentsViewModel)x).AttachmentsForApproval, "TemporaryAttachments", new { CheckAttLimit = DbProperty.TotalSizeLimitKb > 0 }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n                </div>\r\n                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "2d7ca824613848a6a4f8567b044158b8d0b8be30605fa4e235ced78d3f3da0ce76454", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // Passes the upload id, the approval attachments' UniqueUploadId and the size-limit
            // flag to the button partial, with an empty class.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData){
            {"class", ""},
            {"id", $"upload-{((ITicketStateCommentsViewModel)Model).Ticket.iHdTicketId}"},
            {"uniqueId", ((ITicketStateCommentsViewModel)Model).AttachmentsForApproval.UniqueUploadId},
            {"checkAttLimit", DbProperty.TotalSizeLimitKb > 0}
            };
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The approver preview link is written whenever this block is written, with no further
            // model test.
            WriteLiteral("\r\n            </div>\r\n            <div class=\"form-group paddingTopSmall\">\r\n                <a href=\"#\" onclick=\"showMessageForApproverPreview()\">");
#nullable restore
#line 249 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                  Write(Localization.MessageForApproverPreview);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\r\n            </div>\r\n        </div>\r\n");
#nullable restore
#line 251 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        }
                                        break;
                                    // Same layout as the approver block, but its ids carry a
                                    // -commentForRequester suffix, for example
                                    // upload-42-commentForRequester, so both blocks can be on one
                                    // page without clashing.
                                    case "@CommentForRequester":
                                        if (Model is ITicketStateCommentsViewModel)
                                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"col-sm-12 no-col-padding form-group\">\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 20732, "\"", 20764, 2);
            WriteAttributeValue("", 20740, "form-group", 20740, 10, true);
#nullable restore
#line 255 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue(" ", 20750, elementClass, 20751, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 255 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                   Write(JsonHelper.Encode(new { name = "html", id_TableAndColumnName = "tHdTicket.@CommentForRequester", required = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n                ");
#nullable restore
#line 256 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           // CanAddRecipient is true only for a TicketResolveViewModel. Automatic translation is
           // passed as on only when both the activation helper and the database property enable
           // it.
           Write(Html.EditorFor(x => ((ITicketStateCommentsViewModel)x).RequesterNotice, "StringField", new { cssClass = "form-control", Required = true, ticketId = ((ITicketStateCommentsViewModel)Model).Ticket.iHdTicketId, uploadId = ((ITicketStateCommentsViewModel)Model).UniqueUploadIdForRequester, requesterPerson = ((ITicketStateCommentsViewModel)Model).Ticket.RequesterPerson, minRows = 20, participants = ((ITicketStateCommentsViewModel)Model).Ticket.RequestParticipants, CanAddRecipient = (Model is TicketResolveViewModel), automaticContentTranslationActivated = ActivationHelper.IsAutomaticContentTranslationActivated && DbProperty.AutomaticContentTranslation_Enabled, checkAttLimit = DbProperty.TotalSizeLimitKb > 0 }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 257 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.ValidationMessageFor(x => ((ITicketStateCommentsViewModel)x).RequesterNotice));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n            <div class=\"form-group\">\r\n                <label>");
#nullable restore
#line 259 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                  Write(Localization.Attachments);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                <div");
            BeginWriteAttribute("class", " class=\"", 21686, "\"", 21694, 0);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div class=\"documents temporary\" data-parent-id=\"upload-");
#nullable restore
#line 260 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                // Ticket id plus the -commentForRequester suffix
                                                                                // written next must match the id in the partial's
                                                                                // view data below.
                                                                                Write(((ITicketStateCommentsViewModel)Model).Ticket.iHdTicketId);

#line default
#line hidden
#nullable disable
            WriteLiteral("-commentForRequester\">\r\n                        ");
#nullable restore
#line 261 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                   Write(Html.EditorFor(x => ((ITicketStateCommentsViewModel)x).AttachmentsForRequester, "TemporaryAttachments", new { CheckAttLimit = DbProperty.TotalSizeLimitKb > 0 }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n                </div>\r\n                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "2d7ca824613848a6a4f8567b044158b8d0b8be30605fa4e235ced78d3f3da0ce69716", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData){
            {"class", ""},
            {"id", $"upload-{((ITicketStateCommentsViewModel)Model).Ticket.iHdTicketId}-commentForRequester"},
            {"uniqueId", ((ITicketStateCommentsViewModel)Model).AttachmentsForRequester.UniqueUploadId},
            {"checkAttLimit", DbProperty.TotalSizeLimitKb > 0}
            };
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n            </div>\r\n");
#nullable restore
#line 271 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                             // The requester preview link appears only for
                             // ChangeTicketStateViewModel, while the approver block always shows
                             // its preview link.
                             if (Model is ChangeTicketStateViewModel)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"form-group paddingTopSmall\">\r\n                    <a href=\"#\" onclick=\"showMessageForRequesterPreview()\">");
#nullable restore
#line 273 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                      Write(Localization.MessageForRequesterPreview);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\r\n                </div>\r\n");
#nullable restore
#line 275 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n");
#nullable restore
#line 276 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                        }
                                        break;
                                }
                            }
                            else if ("tHdTicketCust".Equals(column.DbColumn.sTable))
                            {
                                // Every read below goes through Values.First(), so Values must
                                // hold at least one entry, because First throws on an empty
                                // sequence.
                                var custom = column.Custom;
                                string typeName = null;
                                // Maps the first value's database type to a client kind. Bit gives
                                // bit, DateTime gives dateTime, Date gives date and Float gives
                                // float. Int gives user when Column.Type is user and number
                                // otherwise, and NVarChar gives stringMulti or string by
                                // Multiline. Decimal, Image, Char and any other type leave
                                // typeName null.
                                switch (custom.Values.First().Column.DbType)
                                {
                                    case SqlDbType.Bit:
                                        typeName = "bit";
                                        break;
                                    case SqlDbType.DateTime:
                                        typeName = "dateTime";
                                        break;
                                    case SqlDbType.Date:
                                        typeName = "date";
                                        break;
                                    case SqlDbType.Decimal:
                                        break;
                                    case SqlDbType.Float:
                                        typeName = "float";
                                        break;
                                    case SqlDbType.Image:
                                        break;
                                    case SqlDbType.Int:
                                        typeName = custom.Values.First().Column.Type == "user" ? "user" : "number";
                                        break;
                                    case SqlDbType.NVarChar:
                                        typeName = custom.Values.First().Column.Multiline ? "stringMulti" : "string";
                                        break;
                                    case SqlDbType.Char:
                                        break;
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div");
            BeginWriteAttribute("class", " class=\"", 9189, "\"", 9210, 1);
#nullable restore
#line 315 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 9197, elementClass, 9197, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 315 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                       // The descriptor id joins custom.Table and the first
                                                                                       // value's sColumn with a dot; for example, table T
                                                                                       // and column Cost give T.Cost. Required comes from
                                                                                       // that value, not from column.Required.
                                                                                       Write(JsonHelper.Encode(new { name = typeName, id_TableAndColumnName = $"{custom.Table}.{custom.Values.First().Column.sColumn}", required = custom.Values.First().Required, requiredRuleMessage = Localization.FillInThisField, suffix = Localization.EnterNumberInRightFormatSentence }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n                        ");
#nullable restore
#line 316 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                   // The lambda refers to the captured custom local. hdSectionId comes from the
                   // model's liHdTicketHdSectionId.
                   Write(Html.EditorFor(m => custom, "CustomColumns", new { useInvalidFormat = useInvalidFormat, hasValues = true, hdSectionId = Model.liHdTicketHdSectionId }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n");
#nullable restore
#line 318 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                // Cleared after the first custom column so later ones get false.
                                // Because the variable belongs to ExecuteAsync, this holds across
                                // sections and the others block alike.
                                useInvalidFormat = false;
                            }
                            // A right item that matched the last left item's Order closes that
                            // pair's row.
                            if (item.Column == 1 && previousGroupOrder == item.Order)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"clearBoth\"></div>\r\n");
#nullable restore
#line 322 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                            }
                        }
                    }
                }

                // Writes a free-text block. A ColSpan of 2 gives a full-width block that also
                // clears floats; any other ColSpan gives a half-width block. The id formTextBlock
                // plus the block id, for example formTextBlock3, also serves as the descriptor id.
                void RenderTextBlock(TextBlockModel textBlock)
                {
                    var col = textBlock.ColSpan == 2 ? "col-sm-12 col-md-12 clearBoth" : "col-sm-6 col-md-6";
                    var textBlockId = "formTextBlock" + textBlock.Id;

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 12317, "\"", 12360, 3);
            WriteAttributeValue("", 12325, "text-block", 12325, 10, true);
#nullable restore
#line 332 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue(" ", 12335, col, 12336, 10, false);
WriteAttributeValue(" ", 12346, elementClass, 12347, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("id", " id=\"", 12361, "\"", 12379, 1);
#nullable restore
#line 332 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue("", 12366, textBlockId, 12366, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 332 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                                                      // The formTextBlock kind is never required, since
                                                                                                                      // the block holds no input.
                                                                                                                      Write(JsonHelper.Encode(new { name = "formTextBlock", id_TableAndColumnName = textBlockId, required = false }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 333 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
       // TextHtml is written through Html.Raw, so its markup reaches the page without HTML
       // encoding.
       Write(Html.Raw(textBlock.TextHtml));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 335 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                }
            }

#line default
#line hidden
#nullable disable

            // Writes the new-ticket attachments block, for NewTicketViewModel only. It holds a
            // label, a documents container keyed upload-{uploadGuid}, a TemporaryAttachments
            // editor and the _AsyncLinkButton partial with the matching id.
            async global::System.Threading.Tasks.Task RenderLiRequestCustomer()
            {
                if (Model is NewTicketViewModel)
                {
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 12659, "\"", 12701, 3);
            WriteAttributeValue("", 12667, "form-group", 12667, 10, true);
            WriteAttributeValue(" ", 12677, "clearBoth", 12678, 10, true);
#nullable restore
#line 343 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
WriteAttributeValue(" ", 12687, elementClass, 12688, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-element=\"");
#nullable restore
#line 343 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                             Write(JsonHelper.Encode(new { name = "attachment", id_TableAndColumnName = "tHdTicket.@Attachments", required = false, requiredRuleMessage = Localization.FillInThisField }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n            ");
#nullable restore
#line 344 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
           Write(Html.LabelFor(x => ((NewTicketViewModel)x).Attachments));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 12958, "\"", 12966, 0);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <div class=\"documents temporary\" data-parent-id=\"upload-");
#nullable restore
#line 345 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                                                                                // uploadGuid here and in the partial's id below must
                                                                                // produce the same text, or the container and the
                                                                                // button no longer share a key.
                                                                                Write(((NewTicketViewModel)Model).uploadGuid.ToString());

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n                    ");
#nullable restore
#line 346 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
               Write(Html.EditorFor(x => ((NewTicketViewModel)x).Attachments, "TemporaryAttachments", new { CheckAttLimit = DbProperty.TotalSizeLimitKb > 0 }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "2d7ca824613848a6a4f8567b044158b8d0b8be30605fa4e235ced78d3f3da0ce36875", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // Unlike the comment blocks, this button's view data also names RequestDescription as
            // editorId, next to the attachments' UniqueUploadId and the size-limit flag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData){
            {"class", ""},
            {"id", $"upload-{((NewTicketViewModel)Model).uploadGuid}"},
            {"uniqueId", ((NewTicketViewModel)Model).Attachments.UniqueUploadId},
            {"editorId", "RequestDescription"},
            {"checkAttLimit", DbProperty.TotalSizeLimitKb > 0}
            };
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Closes the form-group div opened at the start of this block.
            WriteLiteral("\r\n</div>\r\n");
#nullable restore
#line 357 "Mimerex.WebApp/Views/Ticket/_NewTicketFromCatalogColumns.cshtml"
                }
            }

#line default
#line hidden
#nullable disable
        }
    }
}
#pragma warning restore 1591
