/*
 * A software alert row about a product on a computer. Recipients and names are stored as text next
 * to ProductId and ComputerId. There is no key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.SamAlert")]
    public partial class SamAlert
    {
        /// <summary>
        /// The four sent dates are not nullable, so a new object holds DateTime.MinValue in each
        /// until it is set.
        /// </summary>
        public virtual DateTime A1SentDate { get; set; }

        public virtual DateTime A2SentDate { get; set; }

        public virtual DateTime A3SentDate { get; set; }

        public virtual int AlertNum { get; set; }

        public virtual string AlternateApprovedProduct { get; set; }

        public virtual string Computer { get; set; }

        public virtual int ComputerId { get; set; }

        public virtual string PersonEmail { get; set; }

        public virtual string Product { get; set; }

        public virtual int ProductId { get; set; }

        /// <summary>
        /// Recipients is one string, not a list.
        /// </summary>
        public virtual string Recipients { get; set; }

        public virtual int SamAlertRuleId { get; set; }

        public virtual DateTime SentDate { get; set; }

        /// <summary>
        /// AlertNum and SequenceNum are plain ints.
        /// </summary>
        public virtual int SequenceNum { get; set; }

        public virtual string SuperiorEmail { get; set; }

        public virtual string SwManager { get; set; }

        public virtual string User { get; set; }
    }
}
