namespace Mimerex.WebApp.Infrastructure
{
    public static class ControllerNameExtensions
    {
        /// <summary>
        /// A controller's class name without its "Controller" suffix, as routes name it
        /// (nameof(PopupEmptyController) gives "PopupEmpty"); other names are returned as they are.
        /// </summary>
        public static string RemoveSuffix(this string controllerClassName)
        {
            const string suffix = "Controller";
            return controllerClassName.EndsWith(suffix, StringComparison.Ordinal)
                ? controllerClassName.Substring(0, controllerClassName.Length - suffix.Length)
                : controllerClassName;
        }
    }
}
