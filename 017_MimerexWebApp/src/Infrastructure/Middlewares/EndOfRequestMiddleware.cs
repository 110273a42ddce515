/*
 * Runs the rest of the pipeline first, then, at most once an hour, asks the temporary document
 * store to clean up, passing a span of three days. The call runs inline on whichever request
 * crosses the hour mark.
 */
using System;
using System.Threading.Tasks;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Http;

namespace Mimerex.WebApp.Infrastructure.Middlewares
{
    public class EndOfRequestMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ITemporaryDocumentsStore _documentStore;

        public EndOfRequestMiddleware(RequestDelegate next, ITemporaryDocumentsStore documentStore)
        {
            _next = next;
            _documentStore = documentStore;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            await _next(context);
            OnEndOfRequest(context);
        }


        /// <summary>
        /// Static, so every instance shares one timestamp; it starts at type load, so the first
        /// clean-up comes an hour after that.
        /// </summary>
        static DateTime _lastCleanUpTime = DateTime.UtcNow;
        void OnEndOfRequest(HttpContext context)
        {
            if (DateTime.UtcNow - _lastCleanUpTime > TimeSpan.FromHours(1))
            {
                _lastCleanUpTime = DateTime.UtcNow;
                _documentStore?.CleanUp(TimeSpan.FromDays(3));
            }
        }
    }
}
