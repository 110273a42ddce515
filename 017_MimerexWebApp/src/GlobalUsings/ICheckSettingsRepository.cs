// Interfaces that 008 (or ASP.NET Core) names too: 017's classes implement 017's, and the DI scan registers them
// One alias a file: while its class doesn't compile yet, only this line stays out.
global using ICheckSettingsRepository = Mimerex.WebApp.Repository.CheckSettings.Interfaces.ICheckSettingsRepository;
