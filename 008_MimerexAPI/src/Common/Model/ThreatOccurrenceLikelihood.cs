namespace Mimerex.API.Common.Model;

/// <summary>
/// How likely a threat exploits a vulnerability. None (0) means the pair gets no relation; the
/// name of the others is matched against tColumnValue.sExtra1 of NodeRelationCust.ThreatOccurrenceLikelihood.
/// </summary>
public enum ThreatOccurrenceLikelihood
{
    None = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    Critical = 4
}
