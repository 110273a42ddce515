namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// The DetectProfile columns the web app's profile form reads and saves.
    /// </summary>
    public partial class DetectProfile
    {
        public virtual bool DefaultProfile { get; set; }

        public virtual int? HwMethodId { get; set; }

        public virtual int? SwMethodId { get; set; }

        public virtual bool SwIsFull { get; set; }

        public virtual string SwIncludeFiles { get; set; }

        public virtual string SwExcludeFiles { get; set; }
    }
}
