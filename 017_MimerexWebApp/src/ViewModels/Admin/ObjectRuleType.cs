namespace Mimerex.WebApp.ViewModels.Admin;

/// <summary>
/// The default value is Type.
/// </summary>
public enum ObjectRuleType
{
    Type,
    Object,
    All
}
