namespace Mimerex.WebApp.ViewModels.Admin;

/// <summary>
/// The default value is Type.
/// </summary>
public enum ObjectRuleType
{
    Type,
    Object,
    All,
    // The objects-to-move choice "any object", stored as ObjectsOfAllTypes like All.
    AnyObject = All
}
