namespace Mimerex.Apps.API
{
    /// <summary>
    /// Marks a class of a custom app script as an extension that the app invoker finds and calls;
    /// every extension interface (commands, views, tabs, auto actions) derives from it.
    /// </summary>
    public interface ICustomWS
    {
    }
}
