/*
 * How a portal block is returned: partial view (1) or modal window (2).
 */
namespace Mimerex.WebApp.Models.SD.Portal;

public enum PortalBlockResponse
{
    PartialView = 1,
    ModalWindow
}
