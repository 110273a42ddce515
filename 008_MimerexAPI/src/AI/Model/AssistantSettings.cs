namespace Mimerex.API.AI.Model;

/// <summary>
/// The AI assistant's settings, kept as JSON in the ServiceDeskAIAssistant_Settings property. A
/// missing or unreadable property gives these defaults.
/// </summary>
public class AssistantSettings
{
    /// <summary>Deployment of the chat model in use.</summary>
    public string GptModel { get; set; }

    /// <summary>Deployment of the embedding model in use.</summary>
    public string EmbeddingsModel { get; set; }

    /// <summary>Vector size requested from the embedding model; null leaves the model's own.</summary>
    public int? Dimensions { get; set; }

    /// <summary>Longest answer, in tokens, asked of the chat model for a ticket summary or description.</summary>
    public int MaxResponseTokenCount { get; set; } = 1000;

    public SimilarTicketsSettings SimilarTickets { get; set; } = new SimilarTicketsSettings();
    public SimilaritySettings SimilarKnowledges { get; set; } = new SimilaritySettings();
    public SimilaritySettings SimilarServices { get; set; } = new SimilaritySettings();
    public SimilaritySettings SimilarAssets { get; set; } = new SimilaritySettings();
    public SimilaritySettings SimilarNews { get; set; } = new SimilaritySettings();
    public MajorIncidentDetectionSettings MajorIncidentDetection { get; set; } = new MajorIncidentDetectionSettings();

    /// <summary>
    /// Thresholds in percent of similarity: Similarity for entities shown as similar,
    /// SearchSimilarity for a search by text.
    /// </summary>
    public class SimilaritySettings
    {
        public double Similarity { get; set; } = 80;
        public double SearchSimilarity { get; set; } = 80;
    }

    /// <summary>
    /// Similar tickets are found through a composite of the communication, fields and objects
    /// vectors, weighted by these weights.
    /// </summary>
    public class SimilarTicketsSettings : SimilaritySettings
    {
        public double CommunicationVectorWeight { get; set; } = 1;
        public double FieldsVectorWeight { get; set; } = 1;
        public double ObjectsVectorWeight { get; set; } = 1;
    }

    /// <summary>
    /// Major incident score: a weighted mean of the signals (similar incident, critical service,
    /// recent incidents, recent changes, bad health), each with its weight.
    /// </summary>
    public class MajorIncidentDetectionSettings
    {
        public double SimilarIncidentWeight { get; set; } = 1;
        public double CriticalServiceWeight { get; set; } = 1;
        public double RecentIncidentWeight { get; set; } = 1;
        /// <summary>Score of the recent-incidents signal with at least one incident.</summary>
        public double MinimumRecentIncidentScore { get; set; } = 20;
        /// <summary>Score added per recent incident (the sum is capped at 100).</summary>
        public double RecentIncidentScore { get; set; } = 15;
        public double RecentIncidentSimilarity { get; set; } = 80;
        public int RecentIncidentHours { get; set; } = 24;
        public double RecentChangesWeight { get; set; } = 1;
        public double RecentChangesScore { get; set; } = 50;
        public int RecentChangeDays { get; set; } = 7;
        public double BadHealthWeight { get; set; } = 1;
    }
}
