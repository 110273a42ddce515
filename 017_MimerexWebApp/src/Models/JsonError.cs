namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// A JSON answer that reports an error to the page instead of the result.
    /// </summary>
    public class JsonError<T>
    {
        public JsonError(T error)
        {
            Error = error;
        }

        public T Error { get; }
    }
}
