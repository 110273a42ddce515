namespace Mimerex.API.AM.Model;

/// <summary>
/// Risk level bands of an asset relation (likelihood x exploitation probability x asset value):
/// up to 16, up to 31, up to 47, above.
/// </summary>
public enum RiskLevelValue
{
    Level1 = 1,
    Level2 = 2,
    Level3 = 3,
    Level4 = 4
}
