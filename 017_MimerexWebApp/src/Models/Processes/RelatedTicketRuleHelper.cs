/*
 * Turns a service form's columns and sections into a dropdown tree, and renders such a tree as an
 * HTML table of ticket fields. BuildSectionFormItemsTree groups each column under the section that
 * precedes it by Order. BuildTicketFieldsTable walks that tree recursively, writing section rows
 * and field rows through ActTableHelper. The helpers keep no state between calls.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mimerex.WebApp.Models.Processes;

public class RelatedTicketRuleHelper
{
    public static NestedDropdownListItem CreateDropdownItem(ColumnModel item)
    {
        return new NestedDropdownListItem
        {
            Value = item.Variable,
            Text = item.Title,
            NestedList = new List<NestedDropdownListItem>()
        };
    }

    public static List<NestedDropdownListItem> BuildSectionFormItemsTree(IEnumerable<ColumnModel> serviceFormItems, IEnumerable<NewTicketFormSectionModel> serviceFormSections)
    {
        var allFormItems = serviceFormItems.ToList();
        // Sections are sorted because each column is placed by comparing its Order with
        // consecutive section boundaries; columns keep their input order.
        var sections = serviceFormSections.OrderBy(s => s.Order).ToList();
        var result = new List<NestedDropdownListItem>();

        if (sections.Count == 0)
        {
            result.AddRange(allFormItems.Select(CreateDropdownItem));
        }
        else
        {
            int firstSectionOrder = sections.First().Order;

            // 1. Columns BEFORE the first section (no section name in path)
            result.AddRange(
                allFormItems
                    .Where(item => item.Order < firstSectionOrder)
                    .Select(CreateDropdownItem));

            // 2. One node per section
            for (int i = 0; i < sections.Count; i++)
            {
                var section = sections[i];
                int sectionOrder = section.Order;
                // The last section has no upper bound. Example: sections at 5 and 10 put column 7
                // under the first, 12 under the second, and 3 at top level.
                int nextSectionOrder = (i + 1 < sections.Count)
                    ? sections[i + 1].Order
                    : int.MaxValue;

                // Bounds are strict, so a column whose Order equals a section's Order lands in no
                // node.
                var columnsInSection = allFormItems
                    .Where(item => item.Order > sectionOrder && item.Order < nextSectionOrder)
                    .Select(CreateDropdownItem)
                    .ToList();

                result.Add(new NestedDropdownListItem
                {
                    Value = string.Empty,
                    Text = section.Name,
                    NestedList = columnsInSection
                });
            }
        }

        return result;
    }

    public static string BuildTicketFieldsTable(IEnumerable<NestedDropdownListItem> items)
    {
        StringBuilder sb = new StringBuilder();

        sb.Append($"<table cellspacing=\"0\" style=\"table-layout: auto; border: none; border-spacing: 0; {DbProperty.ServiceDesk_HtmlStyle}\"><tbody>");

        AppendFieldsRecursive(sb, items, 0);

        sb.Append("</tbody></table>");

        return sb.ToString();
    }

    private static void AppendFieldsRecursive(StringBuilder sb, IEnumerable<NestedDropdownListItem> items, int level)
    {
        // Passed by ref so ActTableHelper can advance it per field row; each nesting level starts
        // its own counter at zero.
        int orderInLevel = 0;

        foreach (var item in items)
        {
            if (item == null)
                continue;

            // A section with no columns has an empty NestedList, so it falls to the next branch as
            // a plain row with an empty value.
            if (item.NestedList != null && item.NestedList.Count > 0)
            {
                // Section node → render as a separator row
                ActTableHelper.AddSectionNameWithStyle(sb, item.Text, level);

                // Render children with increased level
                AppendFieldsRecursive(sb, item.NestedList, level + 1);
            }
            else if (!IsFieldExcluded(item.Value))
            {
                ActTableHelper.AddToMessageWithStyle(sb, item.Text, item.Value, item.NestedList?.Count ?? 0, ref orderInLevel);
            }
        }
    }

    private static bool IsFieldExcluded(string? value)
    {
        // Exact, case-sensitive matches on these placeholders; null or any other value is kept.
        return value == "[$sHdTicket$]"
            || value == "[$@Attachments$]"
            || value == "[$@Description$]"
            || value == "[$RequestedForPersonId$]";
    }
}
