global using Mimerex.API.Common.Model.Database;

// Table classes that 008 holds too: 017's copy carries the logic 017's callers use, so 017 names its own
global using ActMark = Mimerex.WebApp.Models.Database.ActMark;
global using AdTrustedDomain = Mimerex.WebApp.Models.Database.AdTrustedDomain;
global using KindDataType = Mimerex.WebApp.Models.Database.KindDataType;
global using MimerexModule = Mimerex.WebApp.Models.Database.MimerexModule;
global using MimerexServiceSettings = Mimerex.WebApp.Models.Database.MimerexServiceSettings;
global using TicketPriority = Mimerex.WebApp.Models.Database.TicketPriority;
global using TicketRelationType = Mimerex.WebApp.Models.Database.TicketRelationType;
global using TicketState = Mimerex.WebApp.Models.Database.TicketState;
global using TicketTemplateNode = Mimerex.WebApp.Models.Database.TicketTemplateNode;
global using TicketType = Mimerex.WebApp.Models.Database.TicketType;
global using tColumn = Mimerex.WebApp.Models.Database.tColumn;
global using tColumnValue = Mimerex.WebApp.Models.Database.tColumnValue;
global using tDocument = Mimerex.WebApp.Models.Database.tDocument;
global using tHdSection = Mimerex.WebApp.Models.Database.tHdSection;
global using tHdTicket = Mimerex.WebApp.Models.Database.tHdTicket;
global using tLocale = Mimerex.WebApp.Models.Database.tLocale;
global using tRole = Mimerex.WebApp.Models.Database.tRole;
global using tSla = Mimerex.WebApp.Models.Database.tSla;
global using tString = Mimerex.WebApp.Models.Database.tString;
global using tSwProfile = Mimerex.WebApp.Models.Database.tSwProfile;
global using tblDict = Mimerex.WebApp.Models.Database.tblDict;

// Interfaces that 008 (or ASP.NET Core) names too: 017's classes implement 017's, and the DI scan registers them
global using ICurrentPersonService = Mimerex.WebApp.Service.Common.Interfaces.ICurrentPersonService;
global using ISectionService = Mimerex.WebApp.Service.SD.Interfaces.ISectionService;
global using IWebhookService = Mimerex.WebApp.Service.Common.Interfaces.IWebhookService;
global using IAuthenticationService = Mimerex.WebApp.Service.Common.Interfaces.IAuthenticationService;
global using ITicketRelationTypeRepository = Mimerex.WebApp.Repository.SD.Ticket.Interfaces.ITicketRelationTypeRepository;
global using ICheckSettingsRepository = Mimerex.WebApp.Repository.CheckSettings.Interfaces.ICheckSettingsRepository;
global using IScriptRepository = Mimerex.WebApp.Repository.Common.Interfaces.IScriptRepository;

// Models written twice in 017: the copy named here is built, the other stays out
global using ChangeTicketStateModel = Mimerex.WebApp.Models.SD.Ticket.ChangeTicketStateModel;
global using RequiredColumnsModel = Mimerex.WebApp.Models.SD.Ticket.RequiredColumnsModel;
global using EditPropertyValueViewModel = Mimerex.WebApp.ViewModels.AM.Object.EditPropertyValueViewModel;
global using NewTicketFormColumnExtended = Mimerex.WebApp.Models.Database.NewTicketFormColumnExtended;

// The role names of AccessAuthorize, named three ways by the controllers
global using ERoles = Mimerex.WebApp.Infrastructure.Attributes.Roles;
global using UserRoles = Mimerex.WebApp.Infrastructure.Attributes.Roles;

// Object detail models that the services and controllers name without importing their namespace
global using Mimerex.WebApp.Models.AM.Object.Detail;
// The grid classes, which grids in other namespaces name without importing theirs
global using Mimerex.WebApp.Models.Grid;
