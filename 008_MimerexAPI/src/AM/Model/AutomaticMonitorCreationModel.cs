using System.Collections.Generic;

namespace Mimerex.API.AM.Model;

/// <summary>
/// Settings of automatic monitor creation from scans: whether it is on, where monitors go, and
/// the scope (parent nodes) and excepted classes.
/// </summary>
public class AutomaticMonitorCreationModel
{
    public bool IsEnabled { get; set; }
    public bool CreateAnywhere { get; set; }
    public bool PlaceAlongside { get; set; }
    public List<int> ScopeParentNodeIds { get; set; } = new List<int>();
    public List<int> ExceptionClassIds { get; set; } = new List<int>();
}
