/*
 * Supplies OpenIdConnectOptions to the authentication handler from the application cache. Get
 * builds the options through the factory and caches them for one day under a single fixed key
 * flagged DoNotRemove, whatever name is asked for, and CurrentValue reads the default name.
 */
using Mimerex.API.Utils;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.Options;

namespace Mimerex.WebApp.Infrastructure.Auth;

public class OpenIdConnectOptionsProvider : IOptionsMonitor<OpenIdConnectOptions>
{
  private readonly IOptionsFactory<OpenIdConnectOptions> _optionsFactory;

  public OpenIdConnectOptionsProvider(IOptionsFactory<OpenIdConnectOptions> optionsFactory)
  {
    _optionsFactory = optionsFactory;
  }

  public OpenIdConnectOptions CurrentValue => Get(Options.DefaultName);

  public OpenIdConnectOptions Get(string? name)
  {
    return CacheUtil.GetOrCreateCachedItem("OpenIdConnectSettings", () => _optionsFactory.Create(name), TimeSpan.FromDays(1), CacheUtil.SpecialCacheFlags.DoNotRemove);
  }

  public IDisposable OnChange(Action<OpenIdConnectOptions, string> listener)
  {
    return null; // no need to use this here
  }
}
