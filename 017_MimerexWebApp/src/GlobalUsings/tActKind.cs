// Table classes that 008 holds too: 017's copy carries the logic 017's callers use, so 017 names its own
global using tActKind = Mimerex.WebApp.Models.Database.tActKind;
