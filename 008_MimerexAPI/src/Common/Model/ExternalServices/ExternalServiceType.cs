namespace Mimerex.API.Common.Model.ExternalServices;

/// <summary>
/// An outside service whose usage is metered in ExternalServiceMetric (its ExternalServiceId).
/// </summary>
public enum ExternalServiceType
{
    AzureOpenAI = 1,
    AzureComputerVision = 2,
    ConversationalLanguageUnderstanding = 3,
    DocumentIntelligence = 4,
    AutomaticContentTranslation = 5,
}
