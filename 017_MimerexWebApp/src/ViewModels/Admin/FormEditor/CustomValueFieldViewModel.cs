/*
 * Holds one custom value of a column: its text in mColumnValue and its id.
 */
namespace Mimerex.WebApp.ViewModels.Admin.FormEditor
{
    public class CustomValueFieldViewModel
    {
        public string mColumnValue { get; set; }

        public int iColumnValueId { get; set; }
    }
}
