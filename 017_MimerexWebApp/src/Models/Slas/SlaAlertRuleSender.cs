/*
 * Carries a single sender address string for an SLA alert rule.
 */
namespace Mimerex.WebApp.Models.Slas
{
    public class SlaAlertRuleSender
    {
        public string SenderAddress { get; set; }
    }
}
