// Table classes that 008 holds too: 017's copy carries the saving the SLA alert-rule editor does, so 017 names its own
global using tSlaAlertRule = Mimerex.WebApp.Models.Database.tSlaAlertRule;
