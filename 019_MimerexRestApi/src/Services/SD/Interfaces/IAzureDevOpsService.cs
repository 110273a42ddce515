/*
 * Declares asynchronous handling of webhook content passed as a string, returning a string.
 */
namespace Mimerex.RestApi.Services.SD.Interfaces;

public interface IAzureDevOpsService
{
    Task<string> ProcessWebhookData(string content);
}
