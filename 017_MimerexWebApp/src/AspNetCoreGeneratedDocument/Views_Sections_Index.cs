/*
 * Renders an admin page of sections under the admin layout. It writes a hidden field for the
 * selected section id, then a grid partial fed the whole model or a tree partial fed Model.tree,
 * chosen by the current user's AdminSectionShowedAsGrid setting, and then a hidden multipart form
 * for XML uploads. A "scripts" section carries client code whose single sectionHelper object holds
 * the selection, copy and view state that every handler reads and writes. Most selection changes
 * end in callCommands, which posts that state to the command endpoint and reloads the nav bar.
 * Endpoint URLs are resolved on the server with Url.DefaultAction and written straight into the
 * script text.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Sections_Index), @"mvc.1.0.view", @"/Views/Sections/Index.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Mimerex.WebApp.Infrastructure;
    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"80f459e941e5c0d15b4a8e10eb11234051d95c229279df316383cfd1911fe121", @"/Views/Sections/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Sections/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Sections_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SectionsModel>
    {
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Backing field for the scope manager; it stays null until the first tag helper on the
        /// page asks for it.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Creates the manager lazily and binds it to StartTagHelperWritingScope and
        /// EndTagHelperWritingScope, so Begin and End can redirect output while a tag helper's
        /// content is produced.
        /// </summary>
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
        /// <summary>
        /// These attribute instances are static and shared by every render. The partial name alone
        /// decides which partial view each branch loads.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_SectionsGrid", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_SectionsTree", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page top to bottom. The scripts section is only registered here; its body
        /// runs later, when the layout renders it.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "/Views/Sections/Index.cshtml"
  
    // The title comes from a localized resource. The Layout path makes the admin layout wrap this
    // output.
    ViewBag.Title = Mimerex.WebApp.Resources.Localization.Services;
    Layout = "~/Views/Shared/_LayoutAdmin.cshtml";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"sectionContent\">\r\n    ");
#nullable restore
#line 8 "/Views/Sections/Index.cshtml"
// Emits a hidden input bound to SelectedSectionId, so the model's current selection travels with
// the page.
Write(Html.HiddenFor(m => m.SelectedSectionId));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 9 "/Views/Sections/Index.cshtml"
     // A true setting renders the grid partial with the full model. Any other value renders the
     // tree partial with only Model.tree.
     if (Mimerex.WebApp.Infrastructure.CurrentUserSettings.AdminSectionShowedAsGrid.Value)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        ");
            // Pushes a new execution context for a self-closing partial tag. The string argument
            // identifies this tag instance, and the empty async body means the tag has no child
            // content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "80f459e941e5c0d15b4a8e10eb11234051d95c229279df316383cfd1911fe1215798", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The partial receives the whole SectionsModel here, unlike the tree branch.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = 
#nullable restore
#line 10 "/Views/Sections/Index.cshtml"
                                                                     Model

#line default
#line hidden
#nullable disable
            ;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Runs the partial tag helper. If it left the content unmodified,
            // SetOutputContentAsync renders the (empty) child content. The output is then written,
            // and End pops the context so the next tag starts from the enclosing scope.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 11 "/Views/Sections/Index.cshtml"
    }
    else
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "80f459e941e5c0d15b4a8e10eb11234051d95c229279df316383cfd1911fe1217627", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            // Only the tree member of the model reaches the tree partial. The rest of
            // SectionsModel is not passed on.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = 
#nullable restore
#line 12 "/Views/Sections/Index.cshtml"
                                                                     Model.tree

#line default
#line hidden
#nullable disable
            ;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 13 "/Views/Sections/Index.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n<div class=\"hidden\">\r\n");
#nullable restore
#line 16 "/Views/Sections/Index.cshtml"
     // The using block makes the form's closing tag appear after the inputs written inside it. The
     // form posts multipart data to CheckImport on Sections, so the file is sent. The script finds
     // it by its id, uploadFile.
     using (Html.BeginForm("CheckImport", "Sections", FormMethod.Post, new { id = "uploadFile", enctype = "multipart/form-data", @class = "" }))
    {

#line default
#line hidden
#nullable disable
            // The file input accepts .xml files. Before submit, formBeforeSubmit copies the
            // selected section id into parentSectionId.
            WriteLiteral("        <input id=\"file\" type=\"file\" accept=\".xml\" name=\"file\">\r\n        <input id=\"parentSectionId\" type=\"number\" name=\"parentSectionId\">\r\n        <input type=\"submit\" value=\"Upload Settings\" />\r\n");
#nullable restore
#line 20 "/Views/Sections/Index.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n\r\n");
#nullable restore
#line 161 "/Views/Sections/Index.cshtml"
// Registers a section named "scripts". The delegate writes its markup wherever the layout renders
// that section, not at this point in the page.
DefineSection("scripts", async() => {
    WriteLiteral("\r\n    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "80f459e941e5c0d15b4a8e10eb11234051d95c229279df316383cfd1911fe12110330", async() => {
                // Sets up SectionHelper's state. reset clears only the selection and sets the
                // removed flag, leaving CopiedSectionId and Paste alone, so a copied section can
                // still be pasted after the view reloads. copied takes the current
                // SelectedSectionId as the copy source.
                WriteLiteral(@"
    function SectionHelper() {
        this.COMMANDS_LOADED_EVENT_NAME = 'oncommandsloaded_';
        this.SelectedSectionId = null;
        this.HideRemoved = true;
        this.SectionRemoved = false;
        this.Paste = false;
        this.CopiedSectionId = 0;
        this.SelectedCount = 0;
        this.SelectedIds = [];
        this.CopyWithSubTree = false;
        this.SectionHasChildren = false;
        this.Focused = false;
        this.GridSettings = new GridSettings();
        this.commandsServiceId = 0;
        this.TargetSectionId = null;
        this.HomePage = false;
        this.Folder = false;
        this.IsSectionGridVisible = false;
    }

    SectionHelper.prototype = {
        reset: function(removed) {
            this.SelectedSectionId = null;
            this.SelectedCount = 0;
            this.SectionRemoved = removed;
        },
        copied: function(withSubtree) {
            this.CopiedSectionId = this.SelectedSectionId;
            this.CopyWithSu");
                // toJSON returns only plain state fields. GridSettings, Focused, commandsServiceId
                // and the event-name prefix are left out of the payload posted to the server.
                WriteLiteral(@"bTree = withSubtree;
            this.Paste = true;
        },
        setSelectedSection: function (id, removed, count, homePage, folder, hasChildren) {
            this.SelectedSectionId = id;
            this.SelectedCount = count;
            this.SectionRemoved = removed;
            this.SectionHasChildren = hasChildren;
            this.HomePage = homePage;
            this.Folder = folder;
        },
        toJSON: function () {
            return {
                SelectedSectionId: this.SelectedSectionId,
                HideRemoved: this.HideRemoved,
                SectionRemoved: this.SectionRemoved,
                Paste: this.Paste,
                CopiedSectionId: this.CopiedSectionId,
                SelectedCount: this.SelectedCount,
                SelectedIds: this.SelectedIds,
                CopyWithSubTree: this.CopyWithSubTree,
                SectionHasChildren: this.SectionHasChildren,
                TargetSectionId: this.TargetSectionId,
                Home");
                // callCommands reads the global sectionHelper rather than this. It first records
                // whether the grid element exists, so in tree mode IsSectionGridVisible becomes
                // false.
                WriteLiteral("Page: this.HomePage,\r\n                Folder: this.Folder,\r\n                IsSectionGridVisible: this.IsSectionGridVisible\r\n            };\r\n        },\r\n        callCommands: function () {\r\n            var grid = $(\'#Hd-HdSectionListCtrl\');\r\n            var commandurl = \'");
#nullable restore
#line 186 "/Views/Sections/Index.cshtml"
Write(Url.DefaultAction("GetCommands", "Ticket"));

#line default
#line hidden
#nullable disable
                // The command type depends on SelectedCount: 1 posts 1008, 0 posts 1007 and any
                // other count posts 1009, so three highlighted rows post 1009. In the
                // single-selection case, the callback stores the id as commandsServiceId and
                // triggers a window event built from the prefix plus the id. For id 42 that event
                // is 'oncommandsloaded_42'.
                WriteLiteral(@"';
            sectionHelper.IsSectionGridVisible = $('#Hd-HdSectionListCtrl').length > 0;

            if (sectionHelper.SelectedCount == 1) {
                var serviceId = sectionHelper.SelectedSectionId;
                $.post(commandurl, { type: 1008, param1: JSON.stringify(sectionHelper.toJSON()) },
                    function (returnedData) {
                        reloadNavBar(returnedData, grid);

");
                // When nothing or several rows are selected, the detail panel is closed before the
                // request. editMultiple posts SelectedIds to EditSections in a popup, and returns
                // false so a link calling it does not navigate.
                WriteLiteral("                        sectionHelper.commandsServiceId = serviceId;\r\n                        $(window).trigger(sectionHelper.COMMANDS_LOADED_EVENT_NAME + serviceId);\r\n                    });\r\n            } else if (sectionHelper.SelectedCount == 0) {\r\n                $(\'.layout_body_detail\').detail(\'close\', null);\r\n                $.post(commandurl, { type: 1007, param1: JSON.stringify(sectionHelper.toJSON()) },\r\n                    function(returnedData){\r\n                        reloadNavBar(returnedData, grid);\r\n                    });\r\n            } else {\r\n                $(\'.layout_body_detail\').detail(\'close\', null);\r\n                $.post(commandurl, { type: 1009, param1: JSON.stringify(sectionHelper.toJSON())},\r\n                    function(returnedData){\r\n                        reloadNavBar(returnedData, grid);\r\n                    });\r\n            }\r\n        },\r\n        editMultiple: function () {\r\n            var form = getFormTemplate(CreateUrl(AppBase + \'Sections/EditSections\'));\r\n           ");
                // editFieldsForNewTicketForm sends the selected ids with processId and sectionId
                // both 0. commandHandler stays null until initGrid creates it.
                WriteLiteral(@" form = addParameterToForm(form, ""sectionsIds"", sectionHelper.SelectedIds);
            openPopupWithPost(form);
            return false;
        },
        editFieldsForNewTicketForm: function () {
            var form = getFormTemplate(CreateUrl(AppBase + 'FormEditor/EditFieldsForNewTicketFormInit'));
            form = addParameterToForm(form, ""sectionsIds"", sectionHelper.SelectedIds);
            form = addParameterToForm(form, ""processId"", 0);
            form = addParameterToForm(form, ""sectionId"", 0);
            openPopupWithPost(form);
            return false;
        }
    };

    var sectionHelper = new SectionHelper();
    var commandHandler = null; 

    function copySection() {
        if (sectionHelper.SectionHasChildren) {
                    ShowModalDialog([
                            DialogButtonFactory.Confirm({text: Localization.ExportSubtreeServices}),
                            DialogButtonFactory.ConfirmNonDefault({text: Localization.ExportOnlySelectedServices}");
                // A section with children asks whether to copy the subtree. Confirm calls
                // copied(true), ConfirmNonDefault calls copied(false), and Cancel records nothing.
                // A section without children is marked copied without its subtree at once.
                WriteLiteral(@"),
                            DialogButtonFactory.Cancel()
                        ], Localization['DoYouWishToCopySectionWithSubTree'], Localization['Question'], function (result, params) {
                    if (result === DialogButtons.Confirm)
                        sectionHelper.copied(true);
                    else if (result === DialogButtons.ConfirmNonDefault)
                        sectionHelper.copied(false);                        
            });
        }
        else
            sectionHelper.copied(false);

        sectionHelper.callCommands();
    }

    function downloadSection() {
        var includeSubTree = false;
        if (sectionHelper.SelectedSectionId == null) {
                ShowModalDialog([
                        DialogButtonFactory.Confirm({text: Localization.Export}),
                        DialogButtonFactory.Cancel()
                    ], Localization['DoYouWishToDownloadAllSections'], '', function (result, params) {
                if (result =");
                // With no selection, the user is offered an export of everything. On confirm, the
                // browser goes to DownloadSection with a null sectionId and includeSubTree true,
                // without the related-rules check.
                WriteLiteral("= DialogButtons.Confirm) {\r\n                    window.location = \'");
#nullable restore
#line 263 "/Views/Sections/Index.cshtml"
                                 Write(Url.DefaultAction("DownloadSection", "Sections"));

#line default
#line hidden
#nullable disable
                // If SectionHasChildren is undefined or true, a three-way dialog chooses between
                // subtree and selected-only download. Only a value of false skips straight to a
                // download without the subtree.
                WriteLiteral(@"' + '?' + $.param({ sectionId: null, includeSubTree: true });
                }
            });
        } else {
            if (sectionHelper.SectionHasChildren == undefined || sectionHelper.SectionHasChildren) {
                    ShowModalDialog([
                            DialogButtonFactory.Confirm({text: Localization.ExportSubtreeServices}),
                            DialogButtonFactory.ConfirmNonDefault({text: Localization.ExportOnlySelectedServices}),
                            DialogButtonFactory.Cancel()
                        ], Localization['DoYouWishToDownloadSectionWithSubTree'], Localization['Question'], function (result, params) {
                    if (result === DialogButtons.Confirm) {
                        var downloadLocation = '");
#nullable restore
#line 272 "/Views/Sections/Index.cshtml"
                                         Write(Url.DefaultAction("DownloadSection", "Sections"));

#line default
#line hidden
#nullable disable
                // Both dialog choices build the download URL first. They then hand it to the
                // related-rules check instead of navigating at once.
                WriteLiteral(@"' + '?' + $.param({ sectionId: sectionHelper.SelectedSectionId, includeSubTree: true });
                        checkRelatedTicketRulesAndDownloadSection(sectionHelper.SelectedSectionId, true, downloadLocation);
                    } else if (result === DialogButtons.ConfirmNonDefault) {
                        var downloadLocation = '");
#nullable restore
#line 275 "/Views/Sections/Index.cshtml"
                                         Write(Url.DefaultAction("DownloadSection", "Sections"));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"' + '?' + $.param({ sectionId: sectionHelper.SelectedSectionId, includeSubTree: false });
                        checkRelatedTicketRulesAndDownloadSection(sectionHelper.SelectedSectionId, includeSubTree, downloadLocation);
                    }
                });
            }
            else {
                var downloadLocation = '");
#nullable restore
#line 280 "/Views/Sections/Index.cshtml"
                                 Write(Url.DefaultAction("DownloadSection", "Sections"));

#line default
#line hidden
#nullable disable
                // The check asks ExistsRelatedTicketRulesOutOfSubtree with the same id and subtree
                // flag. A truthy reply shows a warning and navigates only on Continue. A falsy
                // reply navigates immediately.
                WriteLiteral(@"' + '?' + $.param({ sectionId: sectionHelper.SelectedSectionId, includeSubTree: includeSubTree });
                checkRelatedTicketRulesAndDownloadSection(sectionHelper.SelectedSectionId, includeSubTree, downloadLocation);
            }
        }
    }

        function checkRelatedTicketRulesAndDownloadSection(sectionId, includeSubTree, downloadLocation) {
            $.get(CreateUrl(AppBase + 'Sections/ExistsRelatedTicketRulesOutOfSubtree'), { sectionId: sectionId, includeSubTree: includeSubTree }, function (returnedData) {
                if (returnedData) {
                    var text = Localization.ExistsRelatedTicketRulesOutOfSubtree;
                        ShowModalDialog([
                            DialogButtonFactory.Confirm({text: Localization.Continue}),
                            DialogButtonFactory.Cancel()
                        ], text, Localization['Warning'], function (result, params) {
                        if (result === DialogButtons.Confirm) {
                    ");
                // uploadSection only clicks the hidden file input. The change handler then does
                // the submit.
                WriteLiteral(@"        window.location = downloadLocation;
                        }                        
                    });
                } else {
                    window.location = downloadLocation;
                }
            });
        }


    function uploadSection() {
        $('#file').click();
    }

    function fileOnChange() {
        formBeforeSubmit();
        setTimeout(function () {
");
                // After 100 ms, submit handlers are unbound so the native submit goes through. The
                // file value is cleared so choosing the same file again still fires change. The
                // handler is registered again because .one removes it after one call.
                WriteLiteral(@"            $('#uploadFile').unbind('submit').submit();
            $('#file').val("""");
            $('#file').one('change', fileOnChange);
        }, 100);
    }

    $('#file').one('change', fileOnChange);

    function formBeforeSubmit() {
        var name = 'window_' + (new Date()).getTime();
        $('#uploadFile').addClass('dont-show-loader');
        $('#uploadFile').attr('target', name);
        $('#parentSectionId').val(sectionHelper.SelectedSectionId);
        openPopup(event, 'about:blank', undefined, name);
    }

    function pasteSection() {
        var url = '");
#nullable restore
#line 334 "/Views/Sections/Index.cshtml"
              Write(Url.DefaultAction("CopySections", "Sections"));

#line default
#line hidden
#nullable disable
                // pasteSection posts the current selection as the target together with the copied
                // id and subtree flag, plus showRemoved as the inverse of HideRemoved. On success
                // the tree is refreshed at the target. Otherwise the server's errorMessage is
                // shown.
                WriteLiteral(@"';
        displayLoader(true);
        $.post(url, { selectedSectionId: sectionHelper.SelectedSectionId, copiedSectionId: sectionHelper.CopiedSectionId, copyWithSubtree: sectionHelper.CopyWithSubTree, showRemoved: !sectionHelper.HideRemoved },
            function (returnedData) {
                displayLoader(false);
                if (returnedData.success) {
                    refreshSectionsTree(sectionHelper.SelectedSectionId, true);
                }
                else {
                        ShowModalDialog([DialogButtonFactory.Confirm()], returnedData.errorMessage, Localization['Error']);
                }
            }
        );
    }

    function showRemoved() {
        sectionHelper.HideRemoved = !sectionHelper.HideRemoved;
        showAsTreeOrGrid(!sectionHelper.HideRemoved);
    }

    function showAsTreeOrGrid(showRemoved, showTableClicked) {
        if (typeof showRemoved == ""undefined"") {
            showRemoved = null;
        }

        if (showRemoved == nul");
                // An undefined showRemoved becomes null, and in grid mode a null value resets
                // HideRemoved to true. showTableClicked arrives as a string compared
                // case-insensitively to 'true'. If the table is already shown and 'True' is
                // passed, the function returns without a request.
                WriteLiteral(@"l && $('.sectionContent').find(""#tree"").length == 0) {
            sectionHelper.HideRemoved = true;
        }

        if (typeof showTableClicked != ""undefined"") {
            showTableClicked = showTableClicked.toLowerCase() == 'true'
        }

        var isTableShown = $('.sectionContent').find(""#tree"").length === 0;

        if (isTableShown === showTableClicked) {
            return;
        }

        if (isTableShown) {
            totalCountElementsControl(false, false);
        }

        var url = '");
#nullable restore
#line 399 "/Views/Sections/Index.cshtml"
              // Before leaving the grid, totalCountElementsControl(false, false) runs. The server
              // then returns the markup for the other view.
              Write(Url.DefaultAction("ShowSectionAsTreeOrGrid", "Sections"));

#line default
#line hidden
#nullable disable
                // The returned HTML replaces .sectionContent, and the tree or grid is initialised
                // to match what arrived. The selection is reset and commands reloaded, because the
                // old selection no longer exists in the new markup.
                WriteLiteral(@"';
        $.post(url, {showRemoved: showRemoved },
            function (returnedData) {
                $('.sectionContent').html(returnedData);
                if ($('.sectionContent').find(""#tree"").length > 0) {
                    initTree();
                } else {
                    $('body').find('[data-type=grid]').alvaogrid();
                    initGrid();
                }
                sectionHelper.reset(false);
                sectionHelper.callCommands();
            }
        );
    }

    function removeMultipleSectionsRightsForSection(selectedSectionsIds) {
        var sectionsIds = selectedSectionsIds.SelectedIds.toString();
            ShowModalDialog([
                DialogButtonFactory.Destructive({ text: Localization['Remove2'] }),
                DialogButtonFactory.CancelDestructive()
            ], Localization.DeleteSectionsRights, Localization['Warning'], function (result, params) {
            if (result === DialogButtons.Destructive) {
              ");
                WriteLiteral("  $.post(\"");
#nullable restore
#line 425 "/Views/Sections/Index.cshtml"
                    Write(Url.DefaultAction("MultipleSectionsRightsDelete", "Rights"));

#line default
#line hidden
#nullable disable
                // Removal goes ahead only on the Destructive button, and the grid is refreshed
                // once the post returns.
                WriteLiteral("\", { \'sectionsIds\': sectionsIds }, function () {\r\n                    $(\'#Hd-HdSectionListCtrl\').alvaogrid(\'refresh\');\r\n                });\r\n            }\r\n        });\r\n    }\r\n\r\n    function removeSlasRightsForSection(selectedSectionsIds) {\r\n        var sectionsIds = selectedSectionsIds.SelectedIds.toString();\r\n            ShowModalDialog([\r\n                    DialogButtonFactory.Destructive({ text: Localization[\'Remove2\'] }),\r\n                    DialogButtonFactory.CancelDestructive()\r\n                ], Localization.DeleteSectionsRequesters, Localization[\'Warning\'], function (result, params) {\r\n            if (result === DialogButtons.Destructive) {\r\n                $.post(\"");
#nullable restore
#line 438 "/Views/Sections/Index.cshtml"
                    Write(Url.DefaultAction("RemoveSlasRights", "Sections"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\", { \'sectionsId\': sectionsIds }, function () {\r\n                    $(\'#Hd-HdSectionListCtrl\').alvaogrid(\'refresh\');\r\n                });\r\n            }\r\n        });\r\n    }\r\n\r\n    function replaceSlasRightsForSection(selectedSectionsIds) {\r\n        var sectionsIds = selectedSectionsIds.SelectedIds.toString();\r\n        ShowModalWindowPost(\'");
#nullable restore
#line 448 "/Views/Sections/Index.cshtml"
                        Write(Url.DefaultAction("ReplaceSlasRights", "Slas"));

#line default
#line hidden
#nullable disable
                // replaceSlasRightsForSection opens a modal with Id 0 and the comma-joined ids. On
                // load, the tree or the grid is initialised depending on whether #tree exists.
                // Focused is true only after a click on or inside the tree. So Ctrl/Cmd+C (keyCode
                // 67) copies only with exactly one selection, and Ctrl/Cmd+V (86) pastes only when
                // CopiedSectionId is non-zero. preventDefault runs only when one of these acts.
                WriteLiteral("\', { Id: 0, multiSelectedSectionsIds: sectionsIds });\r\n    }\r\n\r\n    $(document).ready(function () {\r\n        if ($(\'.sectionContent\').find(\"#tree\").length > 0) {\r\n            initTree();\r\n        } else {\r\n            initGrid();\r\n        }\r\n    });\r\n\r\n    $(document).click(function (e) {\r\n        if (e.target.id == \"tree\" || $(e.target).parents(\"#tree\").length) {\r\n            sectionHelper.Focused = true;\r\n        } else {\r\n            sectionHelper.Focused = false;\r\n        }\r\n    });\r\n\r\n    $(document).keydown(function (e) {\r\n        if (!sectionHelper.Focused)\r\n            return;\r\n        if (e.ctrlKey || e.metaKey) {\r\n            if (e.keyCode == 67) {\r\n                if (sectionHelper.SelectedCount != 1)\r\n                    return;\r\n                copySection();\r\n                e.preventDefault();\r\n            }\r\n            else if (e.keyCode == 86)\r\n            {\r\n                if (sectionHelper.CopiedSectionId == 0)\r\n                    return;\r\n                pasteSection();\r\n               ");
                // initGrid builds GridSettings from the grid element and a command handler. Its
                // getCommandType repeats callCommands' 1008/1007/1009 choice but counts the rows
                // it is given and forces IsSectionGridVisible to true.
                WriteLiteral(@" e.preventDefault();
            }
        }
    });

    function initGrid() {
        $('.shared-views-command').dropdownsubmenu();
        $('.view-options-normal-submenu').dropdownsubmenu();

        var $grid = $('#Hd-HdSectionListCtrl');
        sectionHelper.GridSettings = new GridSettings($grid);

        commandHandler = new MimerexCommandHandler({
            $grid: $grid,
            getCommandType: function (selectedRows) {
                sectionHelper.IsSectionGridVisible = true;
                if (selectedRows.length === 1) {
                    return { type: 1008, param1: JSON.stringify(sectionHelper.toJSON()) };
                } else if (selectedRows.length === 0) {
                    return { type: 1007, param1: JSON.stringify(sectionHelper.toJSON()) };
                } else {
                    return { type: 1009, param1: JSON.stringify(sectionHelper.toJSON()) };
                }
            }
        });

        $grid.on('highlight', function (e, key, data,");
                // If the key differs from the row data's id, the data is reread from the
                // highlighted row's data-row JSON. SelectedSectionId is set at once, but the full
                // selection waits for GetSectionById's hasChildSections. A non-null
                // dHdSectionRemoved marks the section removed. The detail panel and commands are
                // updated inside that callback.
                WriteLiteral(" checkBoxUsed) {\r\n            if (key !== data.iHdSectionId) {\r\n                var rowData = $grid.find(\".highlight\");\r\n                if (rowData.length > 0)\r\n                    data = jQuery.parseJSON(rowData.attr(\'data-row\'));\r\n            }\r\n\t\t\tsectionHelper.SelectedSectionId = key;\r\n\r\n            $.get(CreateUrl(AppBase + \'Section/GetSectionById\'), { sectionId: key }, function(returnedData) {\r\n                sectionHelper.setSelectedSection(key, data.dHdSectionRemoved == null ? false : true, 1, data.HomePage, data.bHdSectionFolder, returnedData.hasChildSections);\r\n                sectionHelper.TargetSectionId = data.TargetHdSectionId;\r\n\r\n                var options = {\r\n                    detailUrl: CreateUrl(\'");
#nullable restore
#line 541 "/Views/Sections/Index.cshtml"
                                      Write(Url.DefaultAction("GetDetail", "Sections"));

#line default
#line hidden
#nullable disable
                WriteLiteral("/\', { sectionId: sectionHelper.SelectedSectionId }, false),\r\n                    newPageUrl: CreateUrl(\'");
#nullable restore
#line 542 "/Views/Sections/Index.cshtml"
                                      Write(Url.DefaultAction("SectionDetail", "Section"));

#line default
#line hidden
#nullable disable
                // With showDetail true and a positive key, the key becomes a single selection with
                // every flag false and no target, and its detail opens. Otherwise the selection is
                // reset and the panel closed.
                WriteLiteral("/\', { id: sectionHelper.SelectedSectionId }, false),\r\n                    gridSettings: sectionHelper.GridSettings,\r\n                    checkBoxUsed: checkBoxUsed\r\n                };\r\n\r\n                $(\'.layout_body_detail\').detail(null, options);\r\n                sectionHelper.callCommands();\r\n            });\r\n        });\r\n        $grid.on(\'unhighlight\', function (e, key, data, checkBoxUsed, showDetail) {\r\n            if (showDetail === true && key > 0) {\r\n                sectionHelper.setSelectedSection(key, false, 1, false, false, false);\r\n                sectionHelper.TargetSectionId = null;\r\n\r\n                var options = {\r\n                    detailUrl: CreateUrl(\'");
#nullable restore
#line 553 "/Views/Sections/Index.cshtml"
                                      Write(Url.DefaultAction("GetDetail", "Sections"));

#line default
#line hidden
#nullable disable
                WriteLiteral("/\', { sectionId: key }, false),\r\n                    newPageUrl: CreateUrl(\'");
#nullable restore
#line 554 "/Views/Sections/Index.cshtml"
                                      Write(Url.DefaultAction("SectionDetail", "Section"));

#line default
#line hidden
#nullable disable
                // With more than one highlighted row, the count equals the number of rows,
                // SelectedSectionId becomes 0, and each row's iHdSectionId is collected. Three
                // rows give a count of 3 and command type 1009. The three-argument call leaves the
                // home page, folder and children flags undefined.
                WriteLiteral("/\', { id: key }, false),\r\n                    gridSettings: sectionHelper.GridSettings,\r\n                    checkBoxUsed: checkBoxUsed\r\n                };\r\n\r\n                $(\'.layout_body_detail\').detail(null, options);\r\n                sectionHelper.callCommands();\r\n            } else {\r\n                sectionHelper.reset(false);\r\n                $(\'.layout_body_detail\').detail(\'close\', null);\r\n                sectionHelper.callCommands();\r\n            }\r\n        });\r\n        $grid.on(\'unhighlightMultiSelect\', function () {\r\n            var row = $grid.find(\".highlight\");\r\n            if (row.length > 1) {\r\n                sectionHelper.setSelectedSection(0, false, row.length);\r\n                sectionHelper.SelectedIds = [];\r\n                $.each(row, function (index, item) {\r\n                    var jsonData = $(item).data(\'row\');\r\n                    sectionHelper.SelectedIds.push(jsonData.iHdSectionId);\r\n                });\r\n            } else {\r\n                sectionHelper.setSelectedSection(0, ");
                // Double-click editing runs only for a single selection that is not the home page,
                // and passes SelectedSectionId as id.
                WriteLiteral("false, 0);\r\n            }\r\n            sectionHelper.callCommands();\r\n        });\r\n        $grid.on(\'dblclickRow\', function (e, key, data) {\r\n            if (sectionHelper.HomePage != true && sectionHelper.SelectedCount == 1) {\r\n                $grid.alvaogrid(\'editOnDblClick\', \'");
#nullable restore
#line 581 "/Views/Sections/Index.cshtml"
                                             Write(Url.DefaultAction("Edit", "Section"));

#line default
#line hidden
#nullable disable
                // The one-time gridLoadCompleted handler is attached before refresh, so the new
                // row is highlighted once the reload finishes.
                WriteLiteral("\', [{ \'paramName\': \'id\', \'value\': sectionHelper.SelectedSectionId }]);\r\n            }\r\n        });\r\n    }\r\n\r\n        function createSectionSelectRow(id) {\r\n            var grid = $(\'#Hd-HdSectionListCtrl\');\r\n            if (grid.length > 0) {\r\n                grid.one(\'gridLoadCompleted\', function () {\r\n                    grid.alvaogrid(\'highlightNoCheck\', id);\r\n                });\r\n                grid.alvaogrid(\'refresh\');\r\n            }\r\n        }\r\n    ");
            }
            );
            // Wraps the script body in a script tag helper whose type is text/javascript. The run
            // and write steps match the partial tags above.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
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

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are assigned when the page is activated, before ExecuteAsync runs. Url
        /// builds every endpoint written into the script, and Html produces the hidden field and
        /// the upload form.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SectionsModel> Html { get; private set; }
        /// <summary>
        /// Each page instance has its own runner, which executes the tag helpers added to each
        /// execution context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
