// Interfaces that 008 (or ASP.NET Core) names too: 017's classes implement 017's, and the DI scan registers them
global using IObjectRulesService = Mimerex.WebApp.Service.AM.Interfaces.IObjectRulesService;
