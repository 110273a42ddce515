/*
 * Carries the script and popup flag for a section, or for one status within it, together with both
 * display names.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models
{
    public class SectionJavascriptModel
    {
        public int id { get; set; }
        public int SectionId { get; set; }
        public string SectionName { get; set; }
        public int StatusId { get; set; }
        public string StateName { get; set; }
        public string Javascript { get; set; }
        public bool Popup { get; set; }

        /// <summary>
        /// The status name is shown when StatusId is positive; otherwise the section name is shown.
        /// </summary>
        public string Name => (StatusId > 0 ? StateName : SectionName)           ;
    }
}
