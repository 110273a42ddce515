namespace Mimerex.API.AI.Model;

/// <summary>
/// tblHistory.intFlags of the records the AI suggestions lead to.
/// </summary>
public enum HistoryFlag
{
    /// <summary>
    /// An object replaced by another (written on the replacing object, see ObjectService.LogReplacement).
    /// </summary>
    AI_Confirmed_Replacement = 3334
}
