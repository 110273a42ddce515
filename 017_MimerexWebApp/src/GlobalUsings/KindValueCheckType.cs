// The property definition views name the check type of 017's admin models.
global using KindValueCheckType = Mimerex.WebApp.Models.Admin.PropertyDefinitions.KindValueCheckType;
