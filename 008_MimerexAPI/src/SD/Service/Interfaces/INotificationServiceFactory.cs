/*
 * Supplies INotificationService instances through a single Create method.
 */
namespace Mimerex.API.SD.Service.Interfaces;

public interface INotificationServiceFactory
{
    INotificationService Create();
}
