/*
 * Renders one form-editor field card as HTML from a ColumnFieldViewModel. The card is an outer div
 * whose data-* attributes and classes describe the field, a header with gripper, type icons,
 * title, status icons and commands, and a body of settings. ExecuteAsync derives the card's
 * classes, writes the outer markup, then calls TypeIcons, Name, Icons, Commands and Body in that
 * order. Each helper writes straight into the page output, so call order fixes where its markup
 * lands. An optional FieldsForNewTicketFormViewModel from ViewData["data"] supplies the custom
 * description title and feeds the request-name, objects and ticket-description bodies. CommonBody
 * may change the model it is given by forcing Required on.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Admin_FormEditor__Field), @"mvc.1.0.view", @"/Views/Admin/FormEditor/_Field.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
        using System;
        using System.Collections.Generic;
        using System.Linq;
        using System.Threading.Tasks;
        using Microsoft.AspNetCore.Builder;
        using Microsoft.AspNetCore.Hosting;
        using Microsoft.AspNetCore.Http;
        using Microsoft.AspNetCore.Mvc;
        using Microsoft.AspNetCore.Mvc.Rendering;
        using Microsoft.AspNetCore.Mvc.ViewFeatures;
        using Microsoft.Extensions.Configuration;
        using Microsoft.Extensions.DependencyInjection;
        using Mimerex.WebApp;
        using Mimerex.WebApp.Infrastructure;
        using Mimerex.WebApp.ViewModels.Admin.Process;
        using Microsoft.AspNetCore.Localization;
        using Mimerex.WebApp.Models.Sections.FormEditor;
        using Mimerex.WebApp.ViewModels.Admin.FormEditor;
    
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"f4c52dcd6e76df8d5222a29170c4c028addb42a31d797a4c32de1a4494cad797", @"/Views/Admin/FormEditor/_Field.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Admin_FormEditor__Field : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole card: the opening div with its data attributes, then the header and
        /// body containers, filling each container by calling one helper between the literal
        /// fragments that open and close it.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #nullable restore
#line (2,4)-(6,1) "/Views/Admin/FormEditor/_Field.cshtml"

	// The view needs a ColumnFieldViewModel: with any other model type the "as" cast gives null,
	// and the first member access below throws NullReferenceException.
	ColumnFieldViewModel model = Model as ColumnFieldViewModel;
	// A missing ViewData["data"] entry leaves data null, which the helpers treat as "no
	// new-ticket-form settings". A non-null entry of another type makes the direct cast throw
	// InvalidCastException.
	var data = ViewData["data"] == null ? null : (FieldsForNewTicketFormViewModel)ViewData["data"];
	// Always holds four entries, with an empty string for each flag that is false, so the join
	// below can leave extra spaces. Example: only IsNameColumn true gives
	// "new-form-editor-item-request-name" followed by three spaces. The system-field class is kept
	// off SLA and name columns even though those are System typed.
	List<string> dataMetaClass = new List<string>
	{
		model.IsNameColumn ? "new-form-editor-item-request-name" : "",
		model.Type == ColumnType.System && !model.IsSLAColumn && !model.IsNameColumn ? "new-form-editor-item-system-field" : "",
		model.IsObjectsColumn ? "new-form-editor-item-object-field" : "",
        model.IsRequestedForColumn ? "new-form-editor-item-requested-for" : ""
	};

#line default
#line hidden
            // data-val carries the field's Id, while data-title, data-order, data-tableName and
            // data-colName copy the other identifying properties onto the element.
            WriteLiteral("\r\n<div data-val=\"");
#nullable restore
#line (12,21)-(12,31) "/Views/Admin/FormEditor/_Field.cshtml"
Write(model.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-guid=\"");
#nullable restore
#line (12,40)-(12,54) "/Views/Admin/FormEditor/_Field.cshtml"
// A new Guid is drawn on every render, so the same field rendered twice gets two different
// data-guid values; it is not tied to the model.
Write(Guid.NewGuid());

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-title=\"");
#nullable restore
#line (12,67)-(12,81) "/Views/Admin/FormEditor/_Field.cshtml"
Write(model.Title);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-order=\"");
#nullable restore
#line (12,94)-(12,105) "/Views/Admin/FormEditor/_Field.cshtml"
Write(model.Order);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-tableName=\"");
#nullable restore
#line (12,121)-(12,139) "/Views/Admin/FormEditor/_Field.cshtml"
Write(model.TableName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-colName=\"");
#nullable restore
#line (12,153)-(12,172) "/Views/Admin/FormEditor/_Field.cshtml"
Write(model.ColumnName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-type=\"");
#nullable restore
#line (12,184)-(12,206) "/Views/Admin/FormEditor/_Field.cshtml"
// The cast writes the enum's numeric value rather than its name, so data-type holds a number such
// as 0 or 1.
Write((int) model.Type);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            // The class attribute has two parts: the fixed base class and the joined flag classes,
            // separated by the space prefix passed with the second value.
            BeginWriteAttribute("class", "\r\nclass=\"", 1004, "\"", 1064, 2);
            WriteAttributeValue("", 1013, "new-form-editor-item", 1013, 20, true);
#nullable restore
#line (12,216)-(12,256) "/Views/Admin/FormEditor/_Field.cshtml"
WriteAttributeValue(" ", 1033, string.Join(" ", dataMetaClass), 1034, 30, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n\t<div class=\"new-form-editor-item-header\">\r\n\t\t<div");
            BeginWriteAttribute("class", " class=\"", 1118, "\"", 1277, 2);
            WriteAttributeValue("", 1126, "new-form-editor-item-header-gripper", 1126, 35, true);
#nullable restore
#line (14,54)-(14,154) "/Views/Admin/FormEditor/_Field.cshtml"
// Name and requested-for columns get no reorder icon class, so their gripper div stays empty. All
// other columns show the vertical dots icon.
WriteAttributeValue(" ", 1161, !model.IsNameColumn && !model.IsRequestedForColumn ? "icon-ic_fluent_re_order_dots_vertical_20_regular" : "", 1162, 115, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n\t\t<div class=\"new-form-editor-item-header-icons\">\r\n");
#nullable restore
#line (16,4)-(16,18) "/Views/Admin/FormEditor/_Field.cshtml"
                        // Type icons come first in the header, then the title, then status icons,
                        // then commands; swapping these calls reorders the header.
                        TypeIcons(model);

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t</div>\r\n\t\t<div class=\"new-form-editor-item-header-name\">\r\n");
#nullable restore
#line (18,4)-(18,20) "/Views/Admin/FormEditor/_Field.cshtml"
                        // data is passed through so the title can use the custom description name
                        // when one is configured.
                        Name(model, data);

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t</div>\r\n\t\t<div class=\"new-form-editor-item-header-icons\">\r\n");
#nullable restore
#line (20,4)-(20,17) "/Views/Admin/FormEditor/_Field.cshtml"
                        Icons(model);

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t</div>\r\n\t\t<div class=\"new-form-editor-item-header-commands\">\r\n");
#nullable restore
#line (22,4)-(22,20) "/Views/Admin/FormEditor/_Field.cshtml"
                        Commands(model);
	
#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t</div>\r\n\t</div>\r\n\t<div class=\"new-form-editor-item-body\">\r\n\t\t<div class=\"new-form-editor-item-body-wrapper\">\r\n");
#nullable restore
#line (26,4)-(26,18) "/Views/Admin/FormEditor/_Field.cshtml"
                        // The body content depends on the column's SpecificColumnType; see Body
                        // for which variants need data.
                        Body(model, data);

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t</div>\r\n\t</div>\r\n</div>\r\n\r\n");
#nullable restore
#line (29,79)-(30,1) "/Views/Admin/FormEditor/_Field.cshtml"


#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
#nullable restore
#line (32,11)-(67,1) "/Views/Admin/FormEditor/_Field.cshtml"

    /// <summary>
    /// Writes the title and a bracketed type suffix as two spans. For System columns the suffix
    /// names the system kind and adds the mandatory note when Required is set. Example: a required
    /// system column gives " (" + SystemColumn + ", " + MandatoryColumn + ")". A name column that
    /// is not shown swaps in HiddenSystemColumn. Mandatory columns get the mandatory note
    /// regardless of Required. Common and OnlyFormColumn columns get it only when Required is true.
    /// Any other type leaves the suffix empty.
    /// </summary>
    public void Name(ColumnFieldViewModel model, FieldsForNewTicketFormViewModel data)
	{
		string typeName = "";
		// Only the System branch appends this text. The other branches build their own mandatory
		// note, so it is not doubled.
		string addText = model.Required ? ", " + Mimerex.WebApp.Resources.Localization.MandatoryColumn : string.Empty;
		// The title is resolved before the switch because the type suffix never changes it; both
		// feed the span written below.
		string title = ResolveTitle(model, data);

		// Types not listed in the switch fall through with typeName still "", so only the bare
		// title is shown.
		switch (model.Type)
		{
			case ColumnType.System:
				typeName = " (" + Mimerex.WebApp.Resources.Localization.SystemColumn + addText + ")";

				// This check runs after the plain system suffix is set, so for a hidden name
				// column it overwrites that suffix while keeping the mandatory note.
				if (model.IsNameColumn && !model.IsNameShown)
				{
					typeName = " (" + Mimerex.WebApp.Resources.Localization.HiddenSystemColumn + addText + ")";
				}

				break;

			case ColumnType.Mandatory:
				typeName = " (" + Mimerex.WebApp.Resources.Localization.MandatoryColumn + ")";
				break;

			case ColumnType.Common:
			case ColumnType.OnlyFormColumn:
				if (model.Required)
				{
					typeName = " (" + Mimerex.WebApp.Resources.Localization.MandatoryColumn + ")";
				}
				break;
		}

#line default
#line hidden
#nullable disable
            WriteLiteral("        <span class=\"new-form-editor-item-header-name-text\"");
            BeginWriteAttribute("title", " title=\"", 2760, "\"", 2788, 1);
            // The tooltip joins title and suffix with a space, so when typeName is empty the
            // tooltip ends in a trailing space.
            WriteAttributeValue("", 2768, title + " " + typeName, 2768, 20, false);
            EndWriteAttribute();
            WriteLiteral(">");
            Write(title);
            WriteLiteral("</span>\r\n\t\t<span class=\"new-form-editor-item-header-name-text-addition\">");
            Write(typeName);
            WriteLiteral("</span>\r\n");
	}

	/// <summary>
	/// Returns the custom description label only when data is present, UseDescriptionFieldName is
	/// set and the column is the ticket description. Every other case, including data == null,
	/// falls back to the model's ToString().
	/// </summary>
	private string ResolveTitle(ColumnFieldViewModel model, FieldsForNewTicketFormViewModel data)
	{
		if (data == null)
		{
			return model.ToString();
		}

		if (data.UseDescriptionFieldName && model.SpecificColumnType == SpecificColumnType.TicketDescription)
		{
			return data.CustomDescriptionFieldName;
		}

		return model.ToString();
	}

	/// <summary>
	/// Emits up to three status icons from independent checks, so one column can show several.
	/// Examples are the hidden-name eye, the OnlyFormColumn lock and the requested-for info icon.
	/// </summary>
	public void Icons(ColumnFieldViewModel model)
	{
		// For name columns the eye icon element is always written, and only its inline display
		// style follows IsNameShown. The element stays in the markup whether it is visible or not.
		if (model.IsNameColumn)
		{
		#nullable restore
#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t<div");
            BeginWriteAttribute("title", " title=\"", 3359, "\"", 3405, 1);
#nullable restore
#line (98,12)-(98,75) "/Views/Admin/FormEditor/_Field.cshtml"
WriteAttributeValue("", 3367, Mimerex.WebApp.Resources.Localization.IsntShownOnNewTicketForm, 3367, 38, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("class", " class=\"", 3406, "\"", 3533, 4);
            WriteAttributeValue("", 3414, "new-form-editor-item-header-icons-icon", 3414, 38, true);
            WriteAttributeValue(" ", 3452, "new-form-editor-item-header-icons-icon-hidden", 3453, 46, true);
            WriteAttributeValue(" ", 3498, "icon-ic_fluent_", 3499, 16, true);
            WriteAttributeValue("", 3514, "eye_off_20_regular", 3514, 19, false);
            EndWriteAttribute();
            BeginWriteAttribute("style", " style=\"", 3534, "\"", 3590, 3);
            WriteAttributeValue("", 3542, "display:", 3542, 8, true);
#nullable restore
#line (100,68)-(100,125) "/Views/Admin/FormEditor/_Field.cshtml"
// IsNameShown true gives "display: none;", and false gives "display: block;" because of the space
// prefix.
WriteAttributeValue(" ", 3550, model.IsNameShown ? "none" : "block", 3551, 38, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3589, ";", 3589, 1, true);
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line (101,11)-(101,14) "/Views/Admin/FormEditor/_Field.cshtml"

		}

		// OnlyFormColumn fields get a lock icon whose tooltip states the solver team cannot edit
		// them.
		if (model.Type == ColumnType.OnlyFormColumn)
		{
		
#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t<div");
            BeginWriteAttribute("title", " title=\"", 3665, "\"", 3711, 1);
#nullable restore
#line (105,12)-(105,74) "/Views/Admin/FormEditor/_Field.cshtml"
WriteAttributeValue("", 3673, Mimerex.WebApp.Resources.Localization.CantBeEditedBySolverTeam, 3673, 38, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"new-form-editor-item-header-icons-icon new-form-editor-item-header-icons-" +
"icon-add-to-process icon-ic_fluent_lock_closed_20_regular\">\r\n\t\t\t</div>\r\n");
#nullable restore
#line (108,11)-(108,25) "/Views/Admin/FormEditor/_Field.cshtml"

		}
		if (model.IsRequestedForColumn)
		{
			// Reuses the shared Icon helper, so this icon gets the process icon classes rather
			// than the hidden or add-to-process ones used above.
			Icon(Mimerex.WebApp.Resources.Localization.RequestedForHintInfo, "info_20_regular");
		}
	}

	public void TypeIcons(ColumnFieldViewModel model)
	{
        if (model.IsRequestedForColumn)
        {
            Icon(Mimerex.WebApp.Resources.Localization.RequestedForShort, "person_20_regular");
            return;
        }
		if (model.IsObjectsColumn)
		{
			Icon(Mimerex.WebApp.Resources.Localization.Objects, "phone_laptop_20_regular");
			return;
		}

		if (model.IsNameColumn)
		{
			Icon(Mimerex.WebApp.Resources.Localization.RequestName, "text_case_title_20_regular");
			return;
		}

		// Matches the column name as the literal text "@Description"; the comparison is ordinal
		// and case-sensitive.
		if (model.ColumnName == "@Description")
		{
			Icon(Mimerex.WebApp.Resources.Localization.Description, "text_number_format_20_regular");
			return;
		}

		if (model.ColumnName == "@Attachments")
		{
			Icon(Mimerex.WebApp.Resources.Localization.Attachment, "attach_20_regular");
			return;
		}

		// && binds tighter than ||, so this reads as (nvarchar and not a value list) or Comment. A
		// Comment column gets a text icon whatever its DataType.
		if (model.DataType == "nvarchar" && !model.UseColumnValue || model.SpecificColumnType == SpecificColumnType.Comment)
		{
			if (model.Multiline)
			{
				Icon(Mimerex.WebApp.Resources.Localization.MultilineText, "text_number_format_20_regular");
			}
			else
			{
				Icon(Mimerex.WebApp.Resources.Localization.Text, "text_case_title_20_regular");
			}
		}

		if (model.DataType == "datetime")
		{
			Icon(Mimerex.WebApp.Resources.Localization.DateTime, "calendar_clock_20_regular");
		}

		if (model.DataType == "date")
		{
			Icon(Mimerex.WebApp.Resources.Localization.Date, "calendar_20_regular");
		}

		// "int" and "float" share the Number icon, but value-list and SLA columns skip it because
		// the ValueList icon below covers them.
		if (model.DataType == "int" || model.DataType == "float")
		{
			if (!model.UseColumnValue && !model.IsSLAColumn)
			{
				Icon(Mimerex.WebApp.Resources.Localization.Number, "shifts_day_20_regular");
			}
		}

		if (model.DataType == "bit")
		{
			Icon(Mimerex.WebApp.Resources.Localization.YesOrNo, "checkbox_checked_20_regular");
		}

		// Value-list and SLA columns get this icon whatever their DataType, so an nvarchar
		// value-list column shows ValueList instead of a text icon.
		if (model.UseColumnValue || model.IsSLAColumn)
		{
			Icon(Mimerex.WebApp.Resources.Localization.ValueList, "group_list_20_regular");
		}

		if (model.DataType == "user")
		{
			Icon(Mimerex.WebApp.Resources.Localization.User, "person_20_regular");
		}
	}

	/// <summary>
	/// Writes one icon div. The name becomes the hover title, and the icon key is joined to the
	/// "icon-ic_fluent_" prefix with no separator. Example: "attach_20_regular" yields the class
	/// "icon-ic_fluent_attach_20_regular".
	/// </summary>
	public void Icon(string name, string icon)
	{
#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t<div");
            BeginWriteAttribute("title", " title=\"", 5971, "\"", 5984, 1);
#nullable restore
#line (196,11)-(196,16) "/Views/Admin/FormEditor/_Field.cshtml"
WriteAttributeValue("", 5979, name, 5979, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("class", " class=\"", 5985, "\"", 6099, 4);
            WriteAttributeValue("", 5993, "new-form-editor-item-header-icons-icon", 5993, 38, true);
            WriteAttributeValue(" ", 6031, "new-form-editor-item-header-icons-icon-process", 6032, 47, true);
            WriteAttributeValue(" ", 6078, "icon-ic_fluent_", 6079, 16, true);
#nullable restore
#line (196,122)-(196,127) "/Views/Admin/FormEditor/_Field.cshtml"
// The empty prefix glues the key directly onto the preceding "icon-ic_fluent_" value; a space here
// would split it into two classes.
WriteAttributeValue("", 6094, icon, 6094, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line (197,2)-(197,6) "/Views/Admin/FormEditor/_Field.cshtml"
	}

	/// <summary>
	/// Writes the header commands: an expand command, then remove and edit commands. Requested-for
	/// and Comment columns get none of them. Name columns get only the expand command.
	/// </summary>
	public void Commands(ColumnFieldViewModel model)
	{
		if (!model.IsRequestedForColumn && model.SpecificColumnType != SpecificColumnType.Comment)
		{
		
#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t<div");
            BeginWriteAttribute("class", " class=\"", 6283, "\"", 6455, 3);
            WriteAttributeValue("", 6291, "new-form-editor-item-header-commands-command", 6291, 44, true);
            WriteAttributeValue(" ", 6335, "new-form-editor-item-header-commands-command-expand-field", 6336, 58, true);
#nullable restore
#line (201,82)-(201,153) "/Views/Admin/FormEditor/_Field.cshtml"
// SLA columns get an extra empty-body class on the expand command.
WriteAttributeValue(" ", 6393, model.IsSLAColumn ? "new-form-editor-item-empty-body" : "", 6394, 61, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line (202,7)-(202,119) "/Views/Admin/FormEditor/_Field.cshtml"
			// Plain system columns get the expand wrapper but no chevron. The chevron appears for
			// non-system columns and for the special system columns listed here.
			if (model.Type != ColumnType.System || model.IsNameColumn || model.IsSLAColumn || model.IsObjectsColumn || model.IsTicketDescription)
			{
			
#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t<div");
            BeginWriteAttribute("class", " class=\"", 6615, "\"", 6704, 3);
            WriteAttributeValue("", 6623, "new-form-editor-item-header-expand-icon", 6623, 39, true);
            WriteAttributeValue(" ", 6662, "icon-ic_fluent_", 6663, 16, true);
            WriteAttributeValue("", 6678, "chevron_down_20_regular", 6678, 26, false);
            EndWriteAttribute();
            BeginWriteAttribute("style", " style=\"", 6705, "\"", 6784, 3);
            WriteAttributeValue("", 6713, "display:", 6713, 8, true);
#nullable restore
#line (204,66)-(204,128) "/Views/Admin/FormEditor/_Field.cshtml"
            // The chevron is hidden only when the column is an SLA column and IsNameShown is true;
            // every other case shows it inline.
            WriteAttributeValue(" ", 6721, model.IsSLAColumn && model.IsNameShown ? "none" : "inline", 6722, 61, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 6783, ";", 6783, 1, true);
            EndWriteAttribute();

#line default
#line hidden
#nullable disable
            WriteLiteral("></div>\r\n");
#nullable restore
#line (205,7)-(205,12) "/Views/Admin/FormEditor/_Field.cshtml"
			}

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t</div>\r\n");
#nullable restore
#line (207,5)-(207,8) "/Views/Admin/FormEditor/_Field.cshtml"
		}
		if (!model.IsNameColumn && !model.IsRequestedForColumn && model.SpecificColumnType != SpecificColumnType.Comment)
		{
		
#line default
#line hidden
#nullable disable
            WriteLiteral(@"            <div class=""new-form-editor-item-header-commands-command new-form-editor-item-header-commands-command-remove-from-form"">
");
#nullable restore
#line (209,17)-(209,84) "/Views/Admin/FormEditor/_Field.cshtml"
                // Mandatory columns keep the remove wrapper div but get no delete icon inside it.
                if (model.Type != ColumnType.Mandatory)
                {
                
#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div");
            BeginWriteAttribute("class", " class=\"", 7186, "\"", 7242, 3);
            WriteAttributeValue("", 7194, "command-img", 7194, 11, true);
            WriteAttributeValue(" ", 7205, "icon-ic_fluent_", 7206, 16, true);
            WriteAttributeValue("", 7221, "delete_20_regular", 7221, 21, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 7243, "\"", 7279, 1);
#nullable restore
#line (211,71)-(211,112) "/Views/Admin/FormEditor/_Field.cshtml"
WriteAttributeValue("", 7251, Mimerex.WebApp.Resources.Localization.RemoveFromForm, 7251, 28, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line (212,17)-(212,22) "/Views/Admin/FormEditor/_Field.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"            </div>
            <div class=""new-form-editor-item-header-commands-command new-form-editor-item-header-commands-command-edit-field"">
");
#nullable restore
#line (215,17)-(215,113) "/Views/Admin/FormEditor/_Field.cshtml"
                // The edit icon appears only for non-system columns whose TableName is exactly
                // "tHdTicketCust". Otherwise the edit wrapper stays empty.
                if (model.Type != ColumnType.System && model.TableName == "tHdTicketCust")
                {
                
#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div");
            BeginWriteAttribute("class", " class=\"", 7592, "\"", 7646, 3);
            WriteAttributeValue("", 7600, "command-img", 7600, 11, true);
            WriteAttributeValue(" ", 7611, "icon-ic_fluent_", 7612, 16, true);
            WriteAttributeValue("", 7627, "edit_20_regular", 7627, 19, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 7647, "\"", 7673, 1);
#nullable restore
#line (217,71)-(217,107) "/Views/Admin/FormEditor/_Field.cshtml"
WriteAttributeValue("", 7655, Mimerex.WebApp.Resources.Localization.Edit, 7655, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n");
#nullable restore
#line (218,17)-(218,22) "/Views/Admin/FormEditor/_Field.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n");
#nullable restore
#line (220,5)-(220,12) "/Views/Admin/FormEditor/_Field.cshtml"

		}
	}

	/// <summary>
	/// Chooses the body by SpecificColumnType. Common and any unlisted type use CommonBody.
	/// RequestName, Objects and TicketDescription use their own bodies, but only when data is
	/// present. With data null those three hit break and write no body at all, leaving the body
	/// wrapper empty.
	/// </summary>
	public void Body(ColumnFieldViewModel column, FieldsForNewTicketFormViewModel data)
	{
		switch (column.SpecificColumnType)
		{
			case SpecificColumnType.Common:
				CommonBody(column);
				return;

			case SpecificColumnType.RequestName:
				if (data != null)
				{
					NameBody(column, data);
					return;
				}
				break;

			case SpecificColumnType.Objects:
				if (data != null)
				{
					ObjectBody(column, data);
					return;
				}
				break;

			case SpecificColumnType.TicketDescription:
				if (data != null)
				{
					TicketDescriptionBody(column, data);
					return;
				}
				break;
			default:
				CommonBody(column);
				break;
		}
	}

	/// <summary>
	/// Renders the request-name settings. It offers a show/hide choice through two radio buttons on
	/// IsNameShown, and a template editor with its variables menu. data must be non-null, which
	/// Body guarantees before calling. In multi-edit mode it adds an enable checkbox and indents
	/// the rest.
	/// </summary>
	public void NameBody(ColumnFieldViewModel column, FieldsForNewTicketFormViewModel data)
	{
		string template = data.RequestNameTemplate;
		bool IsMultiEdit = data.IsMultiEdit;
		// Both classes are empty outside multi-edit, which leaves empty class attributes on the
		// wrappers.
		string multiEditFormClass = IsMultiEdit ? "multiedit-form-item" : string.Empty;
		string indentClass = IsMultiEdit ? "indent-left" : string.Empty;
		
#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 9061, "\"", 9082, 1);
#nullable restore
#line (295,22)-(295,37) "/Views/Admin/FormEditor/_Field.cshtml"
WriteAttributeValue("", 9069, multiEditFormClass, 9069, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line (296,9)-(313,17) "/Views/Admin/FormEditor/_Field.cshtml"
			if(IsMultiEdit)
			{

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"form-col\">\r\n");
#nullable restore
#line (298,21)-(298,30) "/Views/Admin/FormEditor/_Field.cshtml"
                     // The local copy lets the multi-edit checkbox and label bind to data through
                     // the lambda below.
                     var model = data;

#line default
#line hidden
#nullable disable
            WriteLiteral("                    ");
#nullable restore
#line (299,21)-(299,97) "/Views/Admin/FormEditor/_Field.cshtml"
               Write(Html.CheckBoxFor(mo => model.MultiEditRequestNameEnabled,new{ @value = "1", @class= "ControlEnabledDisabled"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line (300,21)-(300,100) "/Views/Admin/FormEditor/_Field.cshtml"
               Write(Html.LabelFor(mo => model.MultiEditRequestNameEnabled, Mimerex.WebApp.Resources.Localization.RequestName));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n");
#nullable restore
#line (302,17)-(302,24) "/Views/Admin/FormEditor/_Field.cshtml"
			}
#line default
#line hidden
#nullable disable
            WriteLiteral("            <div");
            BeginWriteAttribute("class", " class=\"", 9559, "\"", 9579, 1);
#nullable restore
#line (303,22)-(303,34) "/Views/Admin/FormEditor/_Field.cshtml"
WriteAttributeValue("", 9567, indentClass, 9567, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                <div class=\"form-col\">\r\n                    ");
#nullable restore
#line (305,21)-(305,126) "/Views/Admin/FormEditor/_Field.cshtml"
               // Both radio buttons bind to the same IsNameShown expression with opposite values.
               // The helper marks one of them checked according to the current IsNameShown.
               Write(Html.RadioButtonFor(mo => column.IsNameShown, true, new{ @name = "IsNameShown", @value = "false", @id = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line (306,21)-(306,144) "/Views/Admin/FormEditor/_Field.cshtml"
               Write(Html.LabelFor(mo => column.IsNameShown, Mimerex.WebApp.Resources.Localization.ShowAtForm, new{ @for = "false", @class = "label-no-colon"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div class=\"form-col\">\r\n                    ");
#nullable restore
#line (309,21)-(309,127) "/Views/Admin/FormEditor/_Field.cshtml"
               Write(Html.RadioButtonFor(mo => column.IsNameShown, false, new{ @name = "IsNameShown", @value = "true", @id = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line (310,21)-(310,117) "/Views/Admin/FormEditor/_Field.cshtml"
               Write(Html.LabelFor(mo => column.IsNameShown, Mimerex.WebApp.Resources.Localization.HideAtFormAndAsseblyNameByTemplate, new{ @for = "true" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div");
            BeginWriteAttribute("class", " class=\"", 10275, "\"", 10393, 2);
            WriteAttributeValue("", 10283, "new-form-editor-item-template-field", 10283, 35, true);
#nullable restore
#line (311,56)-(311,116) "/Views/Admin/FormEditor/_Field.cshtml"
// The template block is marked hidden when the name is shown, because the template is only needed
// when the name is assembled from it.
WriteAttributeValue(" ", 10318, column.IsNameShown ? "new-form-editor-item-template-field-hidden" : "", 10319, 74, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                    ");
#nullable restore
#line (312,21)-(312,94) "/Views/Admin/FormEditor/_Field.cshtml"
               // The editor binds to the local template string copied from
               // data.RequestNameTemplate, so what it shows is the value at render time.
               Write(Html.EditorFor(m => template, "StringField", new{ @readOnly = false, @class = "form-control Template", Mandatory = true, rows = 1}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    <div id=\"new-form-editor-item-template-field-mandatory\" class=\"" +
"field-validation-error\" style=\"display: none;\">");
#nullable restore
#line (313,116)-(313,172) "/Views/Admin/FormEditor/_Field.cshtml"
                                                                                                                                                                         // Both validation messages start with display: none;
                                                                                                                                                                         // the markup here never makes them visible.
                                                                                                                                                                         Write(Mimerex.WebApp.Resources.Localization.FillInThisField);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                    <div id=\"new-form-editor-item-template-field-length\" clas" +
"s=\"field-validation-error\" style=\"display: none;\">");
#nullable restore
#line (314,122)-(314,193) "/Views/Admin/FormEditor/_Field.cshtml"
                                                                                                                                                                         // The length message is the localized prefix plus "
                                                                                                                                                                         // 1024", so it shows 1024 as the maximum length.
                                                                                                                                                                         Write(Mimerex.WebApp.Resources.Localization.MaximumLengthCount + " 1024");

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                    <div class=\"marginTopPersonDetail variables-menu\">\r\n" +
"                        ");
#nullable restore
#line (316,25)-(316,182) "/Views/Admin/FormEditor/_Field.cshtml"
                   // The variables menu uses the MessageTemplateVariable editor template, with
                   // typeTemplate set to "template".
                   Write(Html.EditorFor(m => data.Variables, "MessageTemplateVariable", new{ typeTemplate = "template"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n                </div>\r\n            </div>\r\n     " +
"   </div>\r\n");
#nullable restore
#line (321,2)-(322,1) "/Views/Admin/FormEditor/_Field.cshtml"
	}

#line default
#line hidden
#nullable disable
#nullable restore
#line (323,10)-(912,1) "/Views/Admin/FormEditor/_Field.cshtml"

	/// <summary>
	/// Writes the mandatory toggle and the insert-into-template links shared by most fields.
	/// Non-system and objects columns get the Required editor. Non-system, SLA and objects columns
	/// get the insert link, and objects columns get a second link for the path.
	/// </summary>
	public void CommonBody(ColumnFieldViewModel column)
	{
		if (column.Type != ColumnType.System || column.IsObjectsColumn)
		{
			if (column.Type == ColumnType.Mandatory)
			{
				// This mutates the view model so the checkbox renders checked for Mandatory
				// columns. Name has already run, and it does not read Required for Mandatory
				// columns anyway, but the change stays on the instance after this view.
				column.Required = true;
		
#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"form-group float-left\">\r\n                 " +
"   ");
#nullable restore
#line (329,21)-(329,195) "/Views/Admin/FormEditor/_Field.cshtml"
               // The field name embeds the Id, so Id 42 gives "process-required-42". This keeps
               // each card's checkbox distinct and sets Mandatory columns apart from the
               // "required-" names used below.
               Write(Html.EditorFor(m => column.Required, "BoolField", $"process-required-{column.Id}", new{ @Setting = Mimerex.WebApp.Resources.Localization.MandatoryUpperCase, @isRequired = true, @Description = Mimerex.WebApp.Resources.Localization.MandatoryIsSetOnProcess }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n");
#nullable restore
#line (331,17)-(336,5) "/Views/Admin/FormEditor/_Field.cshtml"
			}
			else
			{

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"form-group float-left\">\r\n                    ");
#nullable restore
#line (333,21)-(333,154) "/Views/Admin/FormEditor/_Field.cshtml"
               Write(Html.EditorFor(m => column.Required, "BoolField", $"required-{column.Id}", new{ @Setting = Mimerex.WebApp.Resources.Localization.MandatoryUpperCase, @Description = Mimerex.WebApp.Resources.Localization.MandatoryFieldsForNewTicketForm }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n");
#nullable restore
#line (335,17)-(335,22) "/Views/Admin/FormEditor/_Field.cshtml"
			}
		}

		// Unlike the Required block above, SLA system columns qualify here too, so they get the
		// insert link without a mandatory toggle.
		if (column.Type != ColumnType.System || column.IsSLAColumn || column.IsObjectsColumn)
		{
		
#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"float-right margin-bottom-10\">\r\n                <span");
            BeginWriteAttribute("class", " class=\"", 12281, "\"", 12403, 2);
            WriteAttributeValue("", 12289, "new-form-editor-item-insert-in-template", 12289, 39, true);
#nullable restore
#line (339,66)-(339,126) "/Views/Admin/FormEditor/_Field.cshtml"
// Like the request-name template field, the insert link carries the hidden class when IsNameShown
// is true.
WriteAttributeValue(" ", 12328, column.IsNameShown ? "new-form-editor-item-template-field-hidden" : "", 12329, 74, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-variable=\"");
#nullable restore
#line (339,168)-(339,185) "/Views/Admin/FormEditor/_Field.cshtml"
// The link's data-variable holds the column's Variable value; the link text only changes its
// label.
Write(column.Variable);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">+ ");
#nullable restore
#line (339,190)-(339,279) "/Views/Admin/FormEditor/_Field.cshtml"
Write(column.IsObjectsColumn ? Mimerex.WebApp.Resources.Localization.InsertNameIntoTicketNameTemplate : Mimerex.WebApp.Resources.Localization.InsertIntoTemplate);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (340,17)-(340,43) "/Views/Admin/FormEditor/_Field.cshtml"
				// Objects columns get a second link whose data-variable is the fixed text
				// "[$ObjectsPath$]" rather than a column value.
				if (column.IsObjectsColumn)
				{
		            WriteLiteral("                    <br />\r\n");
            WriteLiteral("                    <span");
            BeginWriteAttribute("class", " class=\"", 12678, "\"", 12800, 2);
            WriteAttributeValue("", 12686, "new-form-editor-item-insert-in-template", 12686, 39, true);
#nullable restore
#line (345,82)-(345,142) "/Views/Admin/FormEditor/_Field.cshtml"
WriteAttributeValue(" ", 12725, column.IsNameShown ? "new-form-editor-item-template-field-hidden" : "", 12726, 74, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-variable=\"[$ObjectsPath$]\">+ ");
#nullable restore
#line (345,185)-(345,268) "/Views/Admin/FormEditor/_Field.cshtml"
Write(Mimerex.WebApp.Resources.Localization.InsertPathIntoTicketNameTemplate);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (346,17)-(346,22) "/Views/Admin/FormEditor/_Field.cshtml"
				}

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n");
#nullable restore
#line (348,26)-(349,5) "/Views/Admin/FormEditor/_Field.cshtml"
		}
    
	}

#line default
#line hidden
#nullable disable
#nullable restore
#line 351 "/Views/Admin/FormEditor/_Field.cshtml"
	/// <summary>
	/// Renders the objects settings. CommonBody runs first, so the required toggle and insert links
	/// come before the class list and custom-name controls. data must be non-null, which Body
	/// guarantees. The multi-edit and single-edit branches write the same controls, but multi-edit
	/// adds enable checkboxes and gates the custom-name checkbox.
	/// </summary>
	public void ObjectBody(ColumnFieldViewModel column, FieldsForNewTicketFormViewModel data)
	{
		bool IsMultiEdit = data.IsMultiEdit;
		string indentClass = IsMultiEdit ? "indent-left" : string.Empty;
		CommonBody(column);
		
#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"clearBoth\">\r\n");
#nullable restore
#line (355,21)-(362,17) "/Views/Admin/FormEditor/_Field.cshtml"
                 var model = data;

                
                // The custom-name checkbox starts checked exactly when ObjectsFieldName is
                // non-empty.
                bool examples = !string.IsNullOrEmpty(data.ObjectsFieldName);
                // One attribute dictionary is built here and passed to both TextBoxFor branches
                // below, so both get the same class, tabindex and disabled state.
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary["class"] = "form-control ObjectsFieldName";
                dictionary["tabindex"] = "1";
                // The name box is disabled unless a custom name exists, and in multi-edit also its
                // enable flag is set. Examples: ObjectsFieldName "" gives disabled; "X" in single
                // edit gives enabled; "X" in multi-edit with MultiEditObjectsFieldNameEnabled
                // false gives disabled.
                if (!examples || (IsMultiEdit && !data.MultiEditObjectsFieldNameEnabled))
                {
                    dictionary["disabled"] = "disabled";
                }
#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (363,17)-(367,17) "/Views/Admin/FormEditor/_Field.cshtml"
                // Multi-edit wraps the class list with an enable checkbox and indentation.
                if (IsMultiEdit)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"multiedit-form-item clearBoth\">\r\n                 " +
"   <div class=\"form-col\">\r\n                        ");
#nullable restore
#line (366,25)-(366,101) "/Views/Admin/FormEditor/_Field.cshtml"
                   Write(Html.CheckBoxFor(mo => model.MultiEditObjectEnabled,new{ @value = "1", @class= "ControlEnabledDisabled"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        ");
#nullable restore
#line (367,25)-(367,100) "/Views/Admin/FormEditor/_Field.cshtml"
                   Write(Html.LabelFor(mo => model.MultiEditObjectEnabled, Mimerex.WebApp.Resources.Localization.LimitFieldByNodeClass));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n                    <div class=\"indent-left\">\r\n " +
"                       <div class=\"clearBoth new-form-editor-item-object-cl" +
"asses\">\r\n                            ");
#nullable restore
#line (370,29)-(370,199) "/Views/Admin/FormEditor/_Field.cshtml"
                       // The ClassList editor is bound to column.Id and gets its suggestions from
                       // ObjectClassesSuggests. The only difference from the single-edit call is
                       // EnvironmentInput true.
                       Write(Html.EditorFor(m => column.Id, "ClassList", new{ @SuggestList = column.ObjectClassesSuggests, @EnvironmentInput = true}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n                    </div>\r\n            " +
"    </div>\r\n");
#nullable restore
#line (374,17)-(378,17) "/Views/Admin/FormEditor/_Field.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div>\r\n                    <div class=\"clearBoth new-form-" +
"editor-item-object-classes\">\r\n                        ");
#nullable restore
#line (377,25)-(377,171) "/Views/Admin/FormEditor/_Field.cshtml"
                   Write(Html.EditorFor(m => column.Id, "ClassList", new{ @SuggestList = column.ObjectClassesSuggests, @EnvironmentInput = false}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n                </div>\r\n");
#nullable restore
#line (380,17)-(381,17) "/Views/Admin/FormEditor/_Field.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (382,17)-(396,17) "/Views/Admin/FormEditor/_Field.cshtml"
                // Multi-edit adds a checkbox for MultiEditObjectsFieldNameEnabled in front of the
                // hand-written custom-name checkbox.
                if (IsMultiEdit)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"multiedit-form-item new-form-editor-item-objects-fie" +
"ld-name-wrapper\">\r\n                   \r\n                    <div class=\"new" +
"-form-editor-item-objects-field-name\">\r\n                        <div clas" +
"s=\"form-col\">\r\n                            ");
#nullable restore
#line (386,29)-(386,126) "/Views/Admin/FormEditor/_Field.cshtml"
                       Write(Html.CheckBoxFor(mo => model.MultiEditObjectsFieldNameEnabled,new{ @value = "1", @name = "MultiEditObjectsFieldNameEnabled"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            // This checkbox is written as raw markup rather than through a helper, so it is not
            // bound to any model property by name.
            WriteLiteral("                            <input type=\"checkbox\" id=\"objects-field-name-enabled\" class=\"ObjectsFieldNameEnabled\" ");
#nullable restore
#line (388,96)-(388,126) "/Views/Admin/FormEditor/_Field.cshtml"
Write(examples ? "checked" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral(" tabindex=\"1\" ");
#nullable restore
#line (388,181)-(388,219) "/Views/Admin/FormEditor/_Field.cshtml"
// In multi-edit the custom-name checkbox is disabled while MultiEditObjectsFieldNameEnabled is
// false. That flag also takes part in the text box's disabled state computed above.
Write(!data.MultiEditObjectsFieldNameEnabled ? "disabled" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral(" />\r\n                            <label for=\"objects-field-name-enabled\"" +
" class=\"label-no-colon\">");
#nullable restore
#line (389,65)-(389,103) "/Views/Admin/FormEditor/_Field.cshtml"
Write(Mimerex.WebApp.Resources.Localization.CustomName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                        </div>\r\n                        <div class=\"" +
"form-col new-form-editor-item-objects-field-name-input\" style=\"margin-botto" +
"m: 7px\">\r\n                            ");
#nullable restore
#line (392,29)-(392,145) "/Views/Admin/FormEditor/_Field.cshtml"
                       Write(Html.TextBoxFor(mo => model.ObjectsFieldName,dictionary));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n                        <div class=\"new-for" +
"m-editor-item-objects-field-name-validation field-validation-error\" style=\"" +
"display: none;\">");
#nullable restore
#line (394,128)-(394,184) "/Views/Admin/FormEditor/_Field.cshtml"
                                                                                                                                                          Write(Mimerex.WebApp.Resources.Localization.FillInThisField);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                    </div>\r\n                </div>\r\n");
#nullable restore
#line (397,17)-(397,24) "/Views/Admin/FormEditor/_Field.cshtml"
                }
                else
                {
                
#line default
#line hidden
#nullable disable
            // Single-edit version: the custom-name checkbox carries no disabled attribute, and
            // only the empty-name rule can disable the text box.
            WriteLiteral("                <div class=\"new-form-editor-item-objects-field-name\">\r\n      " +
"              <div class=\"form-col\">\r\n                        <input typ" +
"e=\"checkbox\" id=\"objects-field-name-enabled\" class=\"ObjectsFieldNameEnabled" +
"\" ");
#nullable restore
#line (401,96)-(401,126) "/Views/Admin/FormEditor/_Field.cshtml"
Write(examples ? "checked" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral(" tabindex=\"1\" />\r\n                        <label for=\"objects-field-name-enab" +
"led\" class=\"label-no-colon\">");
#nullable restore
#line (402,61)-(402,99) "/Views/Admin/FormEditor/_Field.cshtml"
Write(Mimerex.WebApp.Resources.Localization.CustomName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                    </div>\r\n                    <div class=\"for" +
"m-col new-form-editor-item-objects-field-name-input\" style=\"margin-bottom: 7" +
"px\">\r\n                        ");
#nullable restore
#line (405,25)-(405,141) "/Views/Admin/FormEditor/_Field.cshtml"
                   Write(Html.TextBoxFor(mo => model.ObjectsFieldName,dictionary));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n                    <div class=\"new-form-editor" +
"-item-objects-field-name-validation field-validation-error\" style=\"display: " +
"none;\">");
#nullable restore
#line (407,124)-(407,180) "/Views/Admin/FormEditor/_Field.cshtml"
                                                                                                                                                     Write(Mimerex.WebApp.Resources.Localization.FillInThisField);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                </div>\r\n");
#nullable restore
#line (409,17)-(409,22) "/Views/Admin/FormEditor/_Field.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n");
#nullable restore
#line (411,3)-(412,2) "/Views/Admin/FormEditor/_Field.cshtml"
	}

	/// <summary>
	/// Renders the ticket-description custom-name controls. These are a UseDescriptionFieldName
	/// checkbox and a name editor that is read-only while the checkbox value is false. These two
	/// data values are what ResolveTitle reads to relabel the header. data must be non-null, which
	/// Body guarantees.
	/// </summary>
	public void TicketDescriptionBody(
#line default
#line hidden
#nullable disable
#nullable restore
#line 412 "/Views/Admin/FormEditor/_Field.cshtml"
                                   ColumnFieldViewModel column, FieldsForNewTicketFormViewModel data)
	{
		bool IsMultiEdit = data.IsMultiEdit;
		// Besides the multi-edit class, this adds clearBoth, which NameBody's version of the
		// wrapper class does not.
		string multiEditFormClass = IsMultiEdit ? "multiedit-form-item clearBoth" : string.Empty;
		string indentClass = IsMultiEdit ? "indent-left" : string.Empty;

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div");
            BeginWriteAttribute("class", " class=\"", 17520, "\"", 17541, 1);
#nullable restore
#line (416,22)-(416,37) "/Views/Admin/FormEditor/_Field.cshtml"
WriteAttributeValue("", 17528, multiEditFormClass, 17528, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 17561, "\"", 17606, 4);
            // The indent class comes first and may be empty, so outside multi-edit the attribute
            // begins with a space before "row".
            WriteAttributeValue("", 17569, indentClass, 17569, 12, false);
            WriteAttributeValue(" ", 17581, "row", 17582, 4, true);
            WriteAttributeValue(" ", 17585, "admin-row", 17586, 10, true);
            WriteAttributeValue(" ", 17595, "form-group", 17596, 11, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <div class=\"clearBoth new-form-editor-item-object-classes\">" +
"\r\n");
#nullable restore
#line (418,17)-(419,17) "/Views/Admin/FormEditor/_Field.cshtml"
                if (IsMultiEdit)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div class=\"form-col\">\r\n");
#nullable restore
#line (420,25)-(420,34) "/Views/Admin/FormEditor/_Field.cshtml"
                     var model = data;

#line default
#line hidden
#nullable disable
            WriteLiteral("                            ");
#nullable restore
#line (421,29)-(421,153) "/Views/Admin/FormEditor/_Field.cshtml"
                       // The multi-edit enable checkbox gets no label and no
                       // ControlEnabledDisabled class, unlike the request-name and objects ones.
                       Write(Html.CheckBoxFor(mo => model.MultiEditTicketDescriptionCustomNameEnabled,new{ @value = "1"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n");
#nullable restore
#line (423,17)-(424,17) "/Views/Admin/FormEditor/_Field.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    ");
#nullable restore
#line (425,21)-(425,93) "/Views/Admin/FormEditor/_Field.cshtml"
               Write(Html.CheckBoxFor(m => data.UseDescriptionFieldName, new {@value = "1" } ));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line (426,21)-(426,161) "/Views/Admin/FormEditor/_Field.cshtml"
               // readOnly is derived from the current UseDescriptionFieldName at render time, so
               // the editor's initial state matches the checkbox above.
               Write(Html.EditorFor(m => data.CustomDescriptionFieldName, "StringField", new { @envPlaceHolder = Mimerex.WebApp.Resources.Localization.CustomName, @readOnly = !data.UseDescriptionFieldName  }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n");
#nullable restore
#line (429,2)-(430,2) "/Views/Admin/FormEditor/_Field.cshtml"
	}

#line default
#line hidden
#nullable disable

        /// <summary>
        /// These properties are filled by Razor's injection before ExecuteAsync runs. The default!
        /// initializers only quiet nullable warnings, and Html is the helper behind every
        /// CheckBoxFor, LabelFor, RadioButtonFor, TextBoxFor and EditorFor call above.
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
        public IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
