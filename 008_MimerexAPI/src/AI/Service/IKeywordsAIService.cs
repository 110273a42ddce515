namespace Mimerex.API.AI.Service
{
    /// <summary>
    /// Computes ticket keywords through the chat model.
    /// </summary>
    internal interface IKeywordsAIService
    {
        /// <summary>
        /// str.Item1 - result keywords in comma separated format, str.Item2 - list was reset, keywords are from ticket summary
        /// </summary>
        (string, bool) ComputeKeywords(string summary, int ticketId, string entityName);
    }
}
