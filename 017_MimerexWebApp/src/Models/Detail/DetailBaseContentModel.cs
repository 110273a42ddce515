/*
 * Abstract base for detail page content: record Id, active tab, and the tab detail that
 * LoadTabDetail builds.
 */
namespace Mimerex.WebApp.Models.Detail;

public abstract class DetailBaseContentModel
{
    /// <summary>
    /// Id databazoveho zaznamu
    /// </summary>
    public int Id { get; set; }

    public string ActiveTab { get; set; }

    public DetailBaseTabDetailModel TabDetail { get; set; }

    public abstract DetailBaseTabDetailModel LoadTabDetail();
}
