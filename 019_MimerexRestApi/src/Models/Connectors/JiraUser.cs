namespace Mimerex.RestApi.Models.Connectors
{
    /// <summary>
    /// Represents a Jira user with key and display name
    /// </summary>
    public class JiraUser
    {
        /// <summary>
        /// Several identifier fields coexist. Which ones are filled depends on the tracker's
        /// payload.
        /// </summary>
        public string Name { get; set; }
        public string Key { get; set; }
        public string DisplayName { get; set; }
        public string AccountId { get; set; }
    }
}
