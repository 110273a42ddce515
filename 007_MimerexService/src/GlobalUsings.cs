// 007's own namespaces: many of its files name these types without a using.
global using Mimerex.Service.Exceptions;
global using Mimerex.Service.Infrastructure;
global using Mimerex.Service.Infrastructure.EmailClient;
global using Mimerex.Service.Models.AM.AssetCheck;
global using Mimerex.Service.Models.AM.Intune;
global using Mimerex.Service.Models.Common.Email;
global using Mimerex.Service.Providers;
global using Mimerex.Service.Providers.Interfaces;
global using Mimerex.Service.Repository;
global using Mimerex.Service.Repository.Interfaces;
global using Mimerex.Service.Services;
global using Mimerex.Service.Services.Interfaces;
global using Mimerex.Service.Tasks;
global using Mimerex.Service.Tasks.Interfaces;
global using Mimerex.Service.Utils;
