namespace Mimerex.API.Common.Model.CustomApps;

/// <summary>
/// Whether an entity tab of a custom app is shown for a record, with its name and the URL of its
/// content.
/// </summary>
public class EntityTabShowResult
{
    public string Id { get; set; }
    public bool Show { get; set; }
    public string Name { get; set; }
    public string Url { get; set; }

    /// <summary>
    /// A ticket view an app offers is shown as a tab of its own, under the view's id.
    /// </summary>
    public static EntityTabShowResult ViewDescToShowTab(CustomViewDesc view)
        => new EntityTabShowResult { Id = view.Id.ToString(), Show = true, Name = view.Name, Url = view.Url };
}
