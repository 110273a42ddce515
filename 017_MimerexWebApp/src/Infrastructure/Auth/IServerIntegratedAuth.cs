namespace Mimerex.WebApp.Infrastructure.Auth;

/// <summary>
/// Says whether the server's integrated (Negotiate) sign-in is offered. Program looks for a
/// registered factory of it before the container is built; without one the scheme stays off.
/// </summary>
public interface IServerIntegratedAuth
{
    bool IsEnabled { get; }
}
