namespace Mimerex.API.ExternService.WebService.Model;

/// <summary>
/// One property of an audit record sent through the web service.
/// </summary>
public class KeyValue
{
    public string Key { get; set; }
    public string Value { get; set; }
}
