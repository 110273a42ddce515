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
