/*
 * Measures server time per request and reports it through response headers. Controllers call
 * AddPerformanceHeaders to tag a response with an operation type id and Base64-encoded JSON data.
 * When measurement is enabled, the middleware starts a stopwatch and reads those headers back in
 * an OnStarting callback. Depending on the operation's MeasureOnServer and MeasureOnClient flags,
 * it adds duration and start headers for the client, stores an AppOperationRecord on the server,
 * or just strips the tags. The header names are the contract between these steps.
 */
using Microsoft.AspNetCore.Http.Extensions;

using Mimerex.Global.Performance;
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Controllers;
using Mimerex.WebApp.Service.Common.Interfaces;
using System.Collections.Generic;
using System;
using Mimerex.WebApp.Models;
using System.Linq;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Net.Http;

namespace Mimerex.WebApp.Infrastructure.Middlewares
{
    public class PerformanceHelper
    {
        public static readonly string OperationIdHeaderName = "Mimerex-Performance-OperationId";
        public static readonly string OperationDataHeaderName = "Mimerex-Performance-OperationData";
        public static readonly string ServerDurationHeaderName = "Mimerex-Performance-ServerDuration";
        public static readonly string OperationStartedHeaderName = "Mimerex-Performance-OperationStart";

        public static void AddPerformanceHeaders(HttpResponse response, AppOperation.OperationType operType, List<AppOperationData> data, Controller controller)
        {
            
            // The type goes out as its integer value, which PerformanceStop reads back with
            // int.TryParse.
            response.Headers.Append(OperationIdHeaderName, ((int)operType).ToString());

            // API calls get no Device entry; for other types the caller's list itself gains the
            // item.
            if (operType != AppOperation.OperationType.ApiCall)
            {
                // save computer name info
                data.Add(new AppOperationData { DataName = "Device", TextDataValue = controller.GetDeviceType() });
            }
            
            string json = JsonConvert.SerializeObject(data);
            // Base64 keeps any JSON text, including non-ASCII characters, within characters that
            // are valid in a header.
            string base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            response.Headers.Append(OperationDataHeaderName, base64);
        }

        public static void AddPerformanceHeadersForSuggestField(HttpResponse response, SuggestQueryModel model, IEnumerable<AppOperationData> additionalData, Controller controller, [CallerMemberName] string memberName = "")
        {
            // Union drops additional items equal to ones already in the list; CallerMemberName
            // supplies the calling method's name for the Method entry.
            AddPerformanceHeaders(response, AppOperation.OperationType.SuggestBoxLoad, new List<AppOperationData>
                {
                    new AppOperationData("Method", controller.GetType().Name + "." + memberName),
                    new AppOperationData("SearchedText", model?.Query),
                    new AppOperationData("Type", model?.Type)
                }.Union(additionalData).ToList(), controller);
        }

        public static void RemovePerformanceHeaders(HttpResponse response)
        {
            response.Headers.Remove(OperationIdHeaderName);
            response.Headers.Remove(OperationDataHeaderName);
        }

        public static Func<HttpContext, RequestDelegate, Task> PerformanceMiddleware()
        {
            return async (ctx, next) =>
            {
                var stopWatch = new System.Diagnostics.Stopwatch();
                // requestStarted is null when measurement is off at the start of the request, and
                // the OnStarting callback then does nothing.
                var requestStarted = PerformanceStart(stopWatch);
                
                // Both services are resolved from this request's scope before next runs and are
                // captured by the callback.
                var currentPersonService = ctx.RequestServices.GetRequiredService<ICurrentPersonService>();
                var logger = ctx.RequestServices.GetRequiredService<ILogger<PerformanceHelper>>();

                // OnStarting runs just before headers are sent, the last point at which headers
                // set by the controller can be read and changed.
                ctx.Response.OnStarting(() =>
                {
                    if (requestStarted != null)
                    {
                        PerformanceStop(ctx, stopWatch, requestStarted.Value, currentPersonService.GetCurrentPersonId(), logger);
                    }
                    return Task.CompletedTask;
                });

                await next(ctx);
            };
        }

        private static DateTime? PerformanceStart(System.Diagnostics.Stopwatch stopWatch)
        {
            if (!Performance.Instance.Data.IsMeasurementEnabled()) return null;
            DateTime requestStarted = DateTime.UtcNow;
            stopWatch.Reset();
            stopWatch.Start();
            return requestStarted;
        }
        
        private static void PerformanceStop(HttpContext ctx, System.Diagnostics.Stopwatch stopWatch, DateTime requestStarted, int currentPersonId, ILogger<PerformanceHelper> logger)
        {
            // Measurement is checked again, so turning it off during a request skips recording.
            if (!Performance.Instance.Data.IsMeasurementEnabled()) return;

            stopWatch.Stop();

            // Responses with no operation id header, a non-numeric one, or an unknown operation
            // type are left untouched.
            string operIdHeaderValue = (string)ctx.Response.Headers[OperationIdHeaderName];

            if (operIdHeaderValue == null) return;

            if (!int.TryParse(operIdHeaderValue, out int operationTypeID)) return;

            var operation = Performance.Instance.AppOperations.GetOperationByType(operationTypeID);

            if (operation == null) return;

            if (operation.MeasureOnServer)
            {
                if (operation.MeasureOnClient)
                {
                    // Duration is in seconds with three decimals in invariant culture, so 1234 ms
                    // gives "1.234"; the start uses the sortable "s" format of the UTC start time.
                    ctx.Response.Headers.Append(ServerDurationHeaderName, (stopWatch.ElapsedMilliseconds / 1000.0f).ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                    ctx.Response.Headers.Append(OperationStartedHeaderName, requestStarted.ToString("s"));
                }
                else
                {
                    try
                    {
                        string operationData = (string)ctx.Response.Headers[OperationDataHeaderName];

                        if (!string.IsNullOrEmpty(operationData))
                        {
                            string json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(operationData));

                            var data = JsonConvert.DeserializeObject<AppOperationData[]>(json);
                            
                            Uri url = new(ctx.Request.GetEncodedUrl());
                            // The record takes the lower-cased host of the encoded request URL and
                            // the elapsed seconds, for example 0.25 for 250 ms.
                            Performance.Instance.Data.Add(new AppOperationRecord(operation, requestStarted, stopWatch.ElapsedMilliseconds / 1000.0f, 0.0f, currentPersonId, data, url.DnsSafeHost.ToLower()));
                        }
                    }
                    catch (Exception exception)
                    {
                        // Decode or parse errors are only logged and do not break the response;
                        // the tags are removed either way.
                        logger.LogError(exception, "Server performance error");
                    }

                    RemovePerformanceHeaders(ctx.Response);
                }
            }
            else
            {
                // When the server does not measure this operation, the tags are removed so they do
                // not reach the client.
                RemovePerformanceHeaders(ctx.Response);
            }
        }
    }
}
