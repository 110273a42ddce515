/*
 * Where an image preview is shown: the administration main page or attachments.
 */
namespace Mimerex.WebApp.Models.Settings
{
    public enum ImagePreviewType
    {
        AdministrationMainPage = 0,
        Attachments = 1,
    }
}
