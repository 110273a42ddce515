namespace Mimerex.API.Common.Model.Database
{
    public partial class ObjectRule
    {
        /// <summary>The message of the rule's last failed validation (ObjectRuleRepository writes it); null when it passed.</summary>
        public virtual string Error { get; set; }
    }
}
