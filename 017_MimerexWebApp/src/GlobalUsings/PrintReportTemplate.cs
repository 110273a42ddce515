// Table classes that 008 holds too: 017's copy carries the logic 017's callers use, so 017 names its own
// One alias a file: while its class doesn't compile yet, only this line stays out.
global using PrintReportTemplate = Mimerex.WebApp.Models.Database.PrintReportTemplate;
