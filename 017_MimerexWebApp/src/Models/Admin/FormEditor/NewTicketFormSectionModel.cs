/*
 * Extends a form section with editor-side collections (columns, text blocks and generic items) and
 * a static-columns flag. Each collection starts empty, so callers can add to it without a null
 * check.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Models.Sections.FormEditor;

namespace Mimerex.WebApp.Models.Admin.FormEditor;

public class NewTicketFormSectionModel : NewTicketFormSection
{
    [Ignore]
    public bool StaticColumns { get; set; }

    [Ignore]
    public List<NewTicketFormColumnExtended> Columns { get; set; } = [];

    [Ignore]
    public List<TextBlockModel> TextBlocks { get; set; } = [];

    [Ignore]
    public List<ItemModel> Items { get; set; } = [];
}
