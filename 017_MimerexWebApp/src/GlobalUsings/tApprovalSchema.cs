// Table classes that 008 holds too: 017's copy carries the reads of the approval-scheme editor, so 017 names its own
global using tApprovalSchema = Mimerex.WebApp.Models.Database.tApprovalSchema;
