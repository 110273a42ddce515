namespace Mimerex.WebApp.ViewModels.Shared;

/// <summary>
/// Route values that hand the id of the record just saved to the page a popup returns to
/// (PopupEmpty's Index takes it as <c>id</c>).
/// </summary>
public class SelectedIdViewModel
{
    public SelectedIdViewModel(int id)
    {
        this.id = id;
    }

    public int id { get; }
}
