namespace Mimerex.RestApi.Models.Query
{
    /// <inheritdoc />
    public class tblKind : Mimerex.API.Common.Model.Database.tblKind
    {
        /// <summary>
        /// Determines if kind object is readable for authorized user which has HasRightOnAll right.
        /// </summary>
        public bool CanReadAll { get; set; }
        /// <summary>
        /// Determines if kind object is readable only for authorized user which has HasRightOnAll right.
        /// </summary>
        public bool CannotReadAll { get; set; }
    }
}
