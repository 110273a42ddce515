/*
 * Processes SLA alert rules and sends the resulting alerts in one parameterless call.
 */
namespace Mimerex.API.SD.Service.Interfaces;

public interface ISlaAlertRuleService
{
    public void ProcessAndSendAlerts();
}
