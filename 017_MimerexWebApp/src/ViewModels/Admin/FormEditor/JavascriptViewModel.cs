/*
 * Holds the custom JavaScript of a form together with the ids and names of its section and status,
 * and a popup flag.
 */
namespace Mimerex.WebApp.ViewModels.Admin.FormEditor
{
    public class JavascriptViewModel
    {
        public int id { get; set; }

        public int SectionId { get; set; }

        public string SectionName { get; set; }

        public int StatusId { get; set; }

        public string StateName { get; set; }

        public string Javascript { get; set; }

        public bool Popup { get; set; }
    }
}
