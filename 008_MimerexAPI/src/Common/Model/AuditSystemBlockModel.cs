using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.Common.Model;

/// <summary>
/// Who and where of an audit record: database, server, application, user login, computer and IP
/// address. It travels with the record's own properties.
/// </summary>
public class AuditSystemBlockModel
{
    public string DatabaseName { get; set; }
    public string DatabaseServer { get; set; }
    public string Application { get; set; }
    public string CurrentUserLogin { get; set; }
    public string ComputerName { get; set; }
    public string IPaddress { get; set; }

    /// <summary>
    /// The given properties followed by this block's fields, each under its property name.
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> AddToProperties(IEnumerable<KeyValuePair<string, string>> properties)
    {
        return properties.Concat(new[]
        {
            new KeyValuePair<string, string>(nameof(DatabaseName), DatabaseName),
            new KeyValuePair<string, string>(nameof(DatabaseServer), DatabaseServer),
            new KeyValuePair<string, string>(nameof(Application), Application),
            new KeyValuePair<string, string>(nameof(CurrentUserLogin), CurrentUserLogin),
            new KeyValuePair<string, string>(nameof(ComputerName), ComputerName),
            new KeyValuePair<string, string>(nameof(IPaddress), IPaddress),
        }).ToList();
    }
}
