/*
 * Carries two SharePoint folder values as plain strings: a root folder and the section folders.
 */
namespace Mimerex.WebApp.Models
{
    public class SharepointFoldersModel
    {
        public string RootFolder { get; set; }
        public string SectionFolders { get; set; }
    }
}
