/*
 * Single entry point that processes and sends mail alerts.
 */
namespace Mimerex.Service.Services;

public interface IMailSendAlertService
{
  void ProcessAndSendAlerts();
}
