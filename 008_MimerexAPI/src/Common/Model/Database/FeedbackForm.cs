/*
 * Maps dbo.FeedbackForm, a form active from FromDate to ToDate: its title, description, button
 * texts and its fields as JSON, plus who sees it and on which URLs. With no key property,
 * Dapper.Contrib can insert it but not Get, Update or Delete it.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.FeedbackForm")]
    public partial class FeedbackForm
    {
        public virtual string CancelButtonText { get; set; }

        public virtual string Description { get; set; }

        public virtual string FieldsJson { get; set; }

        public virtual DateTime FromDate { get; set; }

        /// <summary>
        /// A version kept as text.
        /// </summary>
        public virtual string FromMimerexVersion { get; set; }

        public virtual Guid Guid { get; set; }

        public virtual string RequiredModules { get; set; }

        public virtual string RoleBehaviorIds { get; set; }

        public virtual bool ShowOnlyToRequester { get; set; }

        public virtual bool ShowToAllSolvers { get; set; }

        public virtual string SubmitButtonText { get; set; }

        public virtual string Title { get; set; }

        public virtual DateTime ToDate { get; set; }

        public virtual string UrlPattern { get; set; }
    }
}
