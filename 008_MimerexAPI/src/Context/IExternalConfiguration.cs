namespace Mimerex.API.Context;

/// <summary>
/// Configuration from arbitrary set of Key/Value pairs
/// this configuraton is set externaly (e.g. from database or from a portal via app)
/// </summary>
public interface IExternalConfiguration
{
    string this[string key]
    {
        get; set;
    }

}
