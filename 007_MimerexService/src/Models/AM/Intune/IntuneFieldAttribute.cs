namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// Označuje vlastnost načítanou z Intune
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IntuneFieldAttribute : Attribute
    {
    }
}
