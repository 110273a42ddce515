namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Carries the state a detail popup needs when it closes.
    /// </summary>
    public class PopupEmptyModel
    {
        public string Page { get; set; }
        public string SuggestFieldType { get; set; }
        //Popup Close - Refresh structures after including new entity in detail popup
        public bool DoNotRefreshMainTreeOrGrid { get; set; }
        /// <summary>
        /// Id of the entity the popup worked on.
        /// </summary>
        public int Id { get; set; }
        public bool RefreshAllRows { get; set; }
        public string NewEntityName { get; set; }
        //Popup Close Refresh Detail
        public bool ForceOpenDetail { get; set; }
    }
}
