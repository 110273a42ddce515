/*
 * Risk levels 1 to 4; the default value 0 has no name.
 */
namespace Mimerex.API.AM.Model
{
    public enum RiskValue
    {
        Low = 1,
        Medium = 2,
        High = 3,
        Critical = 4
    }
}
