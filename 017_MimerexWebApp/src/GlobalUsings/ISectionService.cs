// Interfaces that 008 (or ASP.NET Core) names too: 017's classes implement 017's, and the DI scan registers them
global using ISectionService = Mimerex.WebApp.Service.SD.Interfaces.ISectionService;
