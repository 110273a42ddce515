namespace Mimerex.ActivationKey
{
    /// <summary>
    /// Module numbers for the AI features. The values are this code's own and match no number of
    /// Mimerex.Global.ModuleInfo.ModuleId.
    /// </summary>
    public enum AKModuleE
    {
        ArtificialIntelligence = 6001,
        SDAIAssistant = 6002,
        SemanticSearch = 6003
    }
}
