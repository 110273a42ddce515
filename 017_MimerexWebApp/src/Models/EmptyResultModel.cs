namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Result returned after an action that ends without its own view.
    /// </summary>
    public class EmptyResultModel
    {
        public string Page { get; set; }

        public string SuggestFieldType { get; set; }

        public bool DoNotRefreshMainTreeOrGrid { get; set; }

        public int Id { get; set; }

        /// <summary>Relevant for people spreadsheet import, it is not certain whether all records were read
        /// (while the interface is designed to display only 20 lines)</summary>
        public bool RefreshAllRows { get; set; }

        public string NewEntityName { get; set; }

        /// <summary>For events or downtimes, relevant if it was already open and was modified</summary>
        public bool ForceOpenDetail { get; set; }

        public string ToastTitle { get; set; }

        public string ToastMessage { get; set; }

        public string ToastIntent { get; set; }
    }
}
