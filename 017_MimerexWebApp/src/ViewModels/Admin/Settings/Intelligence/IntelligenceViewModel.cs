/*
 * View models for the intelligence settings page. They hold OpenAI settings, embeddings and chat
 * model names, semantic search flags, recalculation state, and per-name embedding counts of
 * recalculated versus total items.
 */
using Mimerex.WebApp.Models.Settings;

namespace Mimerex.WebApp.ViewModels.Admin.Settings.Intelligence;

/// <summary>
/// Declared with an empty primary constructor, so it acts as a parameterless class. All values come
/// through the setters.
/// </summary>
public class EmbeddingCountViewModel()
{
    public string Name { get; set; }
    public int Recalculated { get; set; }
    public int Total { get; set; }
}
public class IntelligenceViewModel
{
    // Key of the form's summary message for the OpenAI connection check; never filled.
    public string AzureOpenAIServiceSummary { get; set; }

    public bool UseSemanticSearch { get; set; }
    public bool IsSemanticSearchAvailable { get; set; }
    public OpenAISettings OpenAI { get; set; }
    public string EmbeddingsModelName { get; set; }
    public string EmbeddingsDeploymentName { get; set; }
    public string ChatModelName { get; set; }
    public string ChatDeploymentName { get; set; }
    public string RecalculationHours { get; set; }
    public bool IsRecalculationInProgress { get; set; }
    public bool IsFastRecalculationInProgress { get; set; }
    public List<EmbeddingCountViewModel> EmbeddingCounts { get; set; } = [];
}
