// Models written twice in 017: the copy named here is built, the other stays out
global using EditPropertyValueViewModel = Mimerex.WebApp.ViewModels.AM.Object.EditPropertyValueViewModel;
