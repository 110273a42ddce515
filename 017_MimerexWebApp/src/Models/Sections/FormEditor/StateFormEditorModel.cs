using System.Collections.Generic;
using Mimerex.WebApp.Models.Processes;
using Column = Mimerex.WebApp.Models.Processes.Column;

namespace Mimerex.WebApp.Models.Sections.FormEditor;

/// <summary>
/// State form editor data for one process state.
/// </summary>
public class StateFormEditorModel
{
    public int ProcessId { get; set; }

    public int StateId { get; set; }

    public List<ItemModel> FormItems { get; set; } = [];

    public int? SelectedColumnId { get; set; }

    /// <summary>
    /// Existují custom přechody mezi procesy, takže je třeba načíst všechna kandidátní pole vzhledem k nastavení procesu.
    /// </summary>
    public List<Column> AllColumns { get; set; } = [];
}
