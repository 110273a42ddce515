/*
 * Dapper.Contrib row type for dbo.AssetCheckSettings, holding two switches and the subject and
 * text of the confirmation notification, under a caller-supplied byte key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.AssetCheckSettings")]
    public class AssetCheckSettings
    {
        public virtual bool AssetConfirmationByResponsibleUsers { get; set; }
        public virtual string ConfirmationNotificationSubject { get; set; }
        public virtual string ConfirmationNotificationText { get; set; }
        [ExplicitKey]
        public virtual byte id { get; set; }
        public virtual bool SendNotificationForConfirmation { get; set; }
    }
}
