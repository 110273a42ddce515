/*
 * Declares processing raw webhook content given as a string, returning a string.
 */
namespace Mimerex.RestApi.Services.Connectors.Interfaces;

public interface ICiscoMerakiWebhookService
{
    Task<string> ProcessWebhookData(string content);
}
