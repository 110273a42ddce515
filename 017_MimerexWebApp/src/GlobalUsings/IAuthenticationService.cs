// Interfaces that 008 (or ASP.NET Core) names too: 017's classes implement 017's, and the DI scan registers them
global using IAuthenticationService = Mimerex.WebApp.Service.Common.Interfaces.IAuthenticationService;
