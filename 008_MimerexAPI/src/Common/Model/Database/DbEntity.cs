namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// A table row that carries the time it was last modified (its ModifiedBy stamp stands on the
    /// row's own class).
    /// </summary>
    public abstract class DbEntity
    {
        public virtual DateTime? Modified { get; set; }
    }
}
