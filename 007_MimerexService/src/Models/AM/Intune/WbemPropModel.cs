namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// Třída a název WBEM vlastnosti
    /// </summary>
    internal record WbemPropModel(string Class, string Name);
}
