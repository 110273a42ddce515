// The contracts live in each layer's Interfaces namespace, while many classes and facades import
// only the layer's namespace: this imports them for the whole project.
global using Mimerex.API.AI.Infrastructure.Interfaces;
global using Mimerex.API.AI.Repository.Interfaces;
global using Mimerex.API.AI.Service.Interfaces;
global using Mimerex.API.AM.Repository.Interfaces;
global using Mimerex.API.AM.Service.Interfaces;
global using Mimerex.API.Common.Repository.Interfaces;
global using Mimerex.API.Common.Service.Interfaces;
global using Mimerex.API.SD.Repository.Interfaces;
global using Mimerex.API.SD.Service.Interfaces;

// The bare Log.Trace() the repositories and services call.
global using static Mimerex.API.Utils.LoggerExtensions;
// Dapper calls that pass a cancellation token by name.
global using static Mimerex.API.Utils.DapperCancellationExtensions;
