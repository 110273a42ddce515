/*
 * Maps dbo.DetectProfile: a named detection profile with its period, its hardware and software
 * method ids, and the file patterns to include or exclude, keyed by identity id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.DetectProfile")]
    public partial class DetectProfile
    {
        public virtual int DetectPeriod { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual string ProfileName { get; set; }

        // The DetectProfile columns the web app's profile form reads and saves.
        public virtual bool DefaultProfile { get; set; }

        /// <summary>
        /// Null when no hardware method is chosen; SwMethodId works the same way for software.
        /// </summary>
        public virtual int? HwMethodId { get; set; }

        public virtual int? SwMethodId { get; set; }

        public virtual bool SwIsFull { get; set; }

        public virtual string SwIncludeFiles { get; set; }

        public virtual string SwExcludeFiles { get; set; }

    }
}
