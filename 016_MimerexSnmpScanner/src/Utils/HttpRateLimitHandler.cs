/*
 * Message handler that retries requests answered with 429 Too Many Requests when the response
 * carries a Retry-After header. The hold time is kept in one field shared by every request through
 * this handler instance, so one throttled response makes later requests wait too. Reads and writes
 * use Interlocked because concurrent requests touch the field.
 */
using Microsoft.Extensions.Logging;
using System.Net;

namespace Mimerex.Snmp.Scanner.Utils
{
    internal class HttpRateLimitHandler : DelegatingHandler
    {
        private const int MaxRetries = 20;

        private readonly ILogger<HttpRateLimitHandler> logger;

        private long HoldUntilUnixSeconds = 0;

        public HttpRateLimitHandler(ILogger<HttpRateLimitHandler> logger)
        {
            this.logger = logger;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            int retryCount = 0;
            await WaitIfNeeded(cancellationToken);

            var response = await base.SendAsync(request, cancellationToken);

            // At most 20 retries are made. After that, or for a 429 without Retry-After, the last
            // response is returned as is.
            while (retryCount < MaxRetries && response.StatusCode == HttpStatusCode.TooManyRequests && response.Headers.RetryAfter is not null)
            {
                // The 30-second default applies only when the header has neither a date nor a
                // delta.
                DateTimeOffset holdUntil = DateTimeOffset.Now.AddSeconds(30);

                if (response.Headers.RetryAfter.Date is not null)
                    holdUntil = response.Headers.RetryAfter.Date.Value;
                else if (response.Headers.RetryAfter.Delta is not null)
                    holdUntil = DateTimeOffset.Now.Add(response.Headers.RetryAfter.Delta.Value);

                holdUntil.ToLocalTime();
                // Stored as whole Unix seconds, dropping any fraction; zero means no hold.
                var holdUntilUnixSeconds = holdUntil.ToUnixTimeSeconds();

                // A later 429 overwrites an earlier hold, even one that ended later.
                Interlocked.Exchange(ref HoldUntilUnixSeconds, holdUntilUnixSeconds);

                logger.LogDebug("Request ended with code 429. Retry counter: {retryCount}", retryCount);

                await WaitIfNeeded(cancellationToken);
                response = await base.SendAsync(request, cancellationToken);
                retryCount++;
            }


            return response;
        }

        private async ValueTask WaitIfNeeded(CancellationToken cancellationToken)
        {
            var holdUntilUnixSeconds = Interlocked.Read(ref HoldUntilUnixSeconds);
            if (holdUntilUnixSeconds <= 0)
            {
                logger.LogDebug("Request issued without waiting");
                return;
            }

            var holdUntilDateTime = DateTimeOffset.FromUnixTimeSeconds(holdUntilUnixSeconds);
            var timeToWait = holdUntilDateTime - DateTimeOffset.Now;

            if (timeToWait > TimeSpan.Zero)
            {
                logger.LogDebug("Request waiting for {timeToWait} seconds.", timeToWait.TotalSeconds);
                await Task.Delay(timeToWait, cancellationToken);
                return;
            }

            // Clears the expired hold only if no other request has stored a newer one since it was
            // read.
            Interlocked.CompareExchange(ref HoldUntilUnixSeconds, 0, holdUntilUnixSeconds);
            logger.LogDebug("Wait time was negative, request issued without waiting");
            return;
        }
    }
}
