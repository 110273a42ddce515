/*
 * Collects what an error page shows about a failed request: the CustomHttpException, the
 * controller and action names, an optional operation id and URL, and a UTC timestamp. The
 * constructor rejects a null exception or empty names and sets every property. It then builds
 * DetailsToCopy from those properties as a plain-text block.
 */
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using System;

namespace Mimerex.WebApp.Models;

public class CustomErrorModel
{
    public string ActionName { get; private set; }

    public string ControllerName { get; private set; }

    public CustomHttpException Exception { get; private set; }

    public string OperationId { get; private set; }

    public string Timestamp { get; private set; }

    public string OriginalUrl { get; private set; }

    public string DetailsToCopy { get; private set; }

    public CustomErrorModel(CustomHttpException exception, string controllerName, string actionName, string operationId = null, string originalUrl = null)
    {
        if (exception == null) throw new ArgumentNullException(nameof(exception));
        if (string.IsNullOrEmpty(controllerName)) throw new ArgumentException("Cannot be NULL or empty", nameof(controllerName));
        if (string.IsNullOrEmpty(actionName)) throw new ArgumentException("Cannot be NULL or empty", nameof(actionName));

        Exception = exception;
        ControllerName = controllerName;
        ActionName = actionName;
        OperationId = operationId;
        // "u" is the sortable universal format, with the date and time ending in "Z".
        Timestamp = DateTime.UtcNow.ToString("u");
        OriginalUrl = originalUrl;

        // Must run last, since the text reads all the properties set above.
        DetailsToCopy = MakeDetailsToCopy();
    }

    private string MakeDetailsToCopy()
    {
        // With an operation id, the exception text is left out and the id is given for finding it
        // in the logs. Without one, the full StringLib.ExplodeException output is embedded
        // instead.
        if (!string.IsNullOrEmpty(OperationId))
        {
            return $"""
                ------------------------------
                | Mimerex WebApp error details |
                ------------------------------
                Operation ID: {OperationId}
                Timestamp: {Timestamp}
                Url: {OriginalUrl}
                Error code: {Exception?.StatusCode}
                Controller: {ControllerName}
                Action: {ActionName}            
                Exception stacktrace is redacted, use Operation ID to find details in logs.
                -------------------------------------
                | End of Mimerex WebApp error details |
                -------------------------------------
                """;
        }
        else
        {
            return $"""
                ------------------------------
                | Mimerex WebApp error details |
                ------------------------------
                Timestamp: {Timestamp}
                Url: {OriginalUrl}
                Error code: {Exception?.StatusCode}
                Controller: {ControllerName}
                Action: {ActionName}            
                Exception:
                {StringLib.ExplodeException(Exception)}
                -------------------------------------
                | End of Mimerex WebApp error details |
                -------------------------------------
                """;
        }
    }
}
