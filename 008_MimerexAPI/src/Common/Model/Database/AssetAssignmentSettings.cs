/*
 * Dapper.Contrib row type for dbo.AssetAssignmentSettings: switches plus subject and text pairs
 * for reception confirmation and returned-asset notification, and optional print report template
 * ids.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.AssetAssignmentSettings")]
    public class AssetAssignmentSettings
    {
        public virtual int? ConfirmationPrintReportTemplateId { get; set; }
        public virtual bool GeneratePdfByConfirmation { get; set; }
        /// <summary>
        /// With ExplicitKey, Dapper.Contrib inserts this byte key as given instead of reading back
        /// a generated identity, so callers must set it.
        /// </summary>
        [ExplicitKey]
        public virtual byte id { get; set; }
        public virtual int? NotificationOfReturnedAssetPrintReportTemplateId { get; set; }
        public virtual string NotificationOfReturnedAssetSubject { get; set; }
        public virtual string NotificationOfReturnedAssetText { get; set; }
        public virtual string ReceptionConfirmationSubject { get; set; }
        public virtual string ReceptionConfirmationText { get; set; }
        public virtual bool RequireReceptionConfirmation { get; set; }
        public virtual bool SendNotificationOfReturnedAsset { get; set; }
    }
}
