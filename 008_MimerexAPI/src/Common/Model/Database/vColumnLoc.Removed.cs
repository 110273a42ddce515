namespace Mimerex.API.Common.Model.Database
{
    public partial class vColumnLoc
    {
        /// <summary>
        /// tColumn.Removed, as the view selects it: when the column was removed, null while in use.
        /// </summary>
        public virtual DateTime? Removed { get; set; }
    }
}
