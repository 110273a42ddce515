namespace Mimerex.WebApp.Infrastructure
{
    /// <summary>
    /// Route values of a command's link that carry one id ("?id=..."). The actions it links to
    /// (ApprovalScheme Edit and ApprovalItems) bind a plain <c>int id</c>, so the value goes as it is.
    /// </summary>
    public class EncrypStringObject<T>
    {
        public EncrypStringObject(T id)
        {
            this.id = id;
        }

        public T id { get; }
    }
}
