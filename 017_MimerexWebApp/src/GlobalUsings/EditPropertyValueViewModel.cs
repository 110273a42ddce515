// Models written twice in 017: the copy named here is built, the other stays out
// One alias a file: while its class doesn't compile yet, only this line stays out.
global using EditPropertyValueViewModel = Mimerex.WebApp.ViewModels.AM.Object.EditPropertyValueViewModel;
