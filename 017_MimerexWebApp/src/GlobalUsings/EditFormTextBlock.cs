// Models written twice (017 and 008's Common/Model/Database, the same members): the copy named here is built
// One alias a file: while its class doesn't compile yet, only this line stays out.
global using EditFormTextBlock = Mimerex.WebApp.Models.Admin.FormEditor.EditFormTextBlock;
