/*
 * Each logger the provider makes keeps only entries of these categories, at Information or above.
 * It writes each kept entry to the tenant diagnostics log, prefixed with its category, and then
 * passes the same entry to the injected logger. The provider and its loggers share only that
 * injected logger, which may be null.
 */
using Microsoft.Extensions.Logging;
using Mimerex.API.Internal;

namespace Mimerex.WebApp.Infrastructure.Auth;

/// <summary>
/// Hands the ASP.NET Core log entries of the OpenID Connect sign-in (and the identity-model
/// library under it) on to the tenant diagnostics log, so sign-in failures show in the tenant's
/// logs. Entries of other categories are left to the other providers.
/// </summary>
public sealed class OidcForwardingLoggerProvider : ILoggerProvider
{
    private readonly ILogger _logger;

    public OidcForwardingLoggerProvider(ILogger logger)
    {
        _logger = logger;
    }

    public ILogger CreateLogger(string categoryName)
    {
        return new OidcForwardingLogger(categoryName, _logger);
    }

    public void Dispose()
    {
    }

    public sealed class OidcForwardingLogger : ILogger
    {
        private readonly string _categoryName;
        private readonly ILogger _inner;

        public OidcForwardingLogger(string categoryName, ILogger inner)
        {
            // A null category becomes empty, which matches neither test below, so such a logger
            // writes nothing.
            _categoryName = categoryName ?? string.Empty;
            _inner = inner;
        }

        private bool IsOidcCategory =>
            _categoryName.Contains("OpenIdConnect", StringComparison.OrdinalIgnoreCase)
            || _categoryName.StartsWith("Microsoft.IdentityModel", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Scopes are not kept; callers get null.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Example: Information from
        /// "Microsoft.AspNetCore.Authentication.OpenIdConnect.OpenIdConnectHandler" passes; Debug
        /// or Trace from it does not.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information && logLevel != LogLevel.None && IsOidcCategory;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            string message = $"{_categoryName}: {formatter(state, exception)}";
            var log = TenantDiagnosticsLog.Get();
            // Critical folds into Error; only Information reaches the default branch, since lower
            // levels were filtered out.
            switch (logLevel)
            {
                case LogLevel.Critical:
                case LogLevel.Error:
                    log.Error(exception, message);
                    break;
                case LogLevel.Warning:
                    log.Warn(exception, message);
                    break;
                default:
                    log.Info(exception, message);
                    break;
            }

            // The inner logger sees only entries that passed the filter.
            _inner?.Log(logLevel, eventId, state, exception, formatter);
        }
    }
}
