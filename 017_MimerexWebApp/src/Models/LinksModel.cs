using System;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// One link posted with a form, under the unique name it is stored with.
    /// </summary>
    public class LinksModel
    {
        public LinksModel(string link, Guid uniqueName)
        {
            Link = link;
            UniqueName = uniqueName;
        }

        public string Link { get; }
        public Guid UniqueName { get; }
    }
}
