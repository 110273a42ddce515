namespace Mimerex.WebApp.Models.Detail
{
    public class DetailBaseHeaderInfoModel
    {
        /// <summary>
        /// Virtual so that a header can hide the general copy button; it is shown by default.
        /// </summary>
        public virtual bool ShowGeneralCopyButton => true;

        public string Path { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// A further section of the header (a partial view and its model), or null.
        /// </summary>
        public DetailBaseHeaderAdditionalSectionModel AdditionalSection { get; set; }
    }
}
