global using Mimerex.API.Common.Model.Database;

// The aliases of 017's own table classes, interfaces and models stand one a file in GlobalUsings/

// The role names of AccessAuthorize, named three ways by the controllers
global using ERoles = Mimerex.WebApp.Infrastructure.Attributes.Roles;
global using UserRoles = Mimerex.WebApp.Infrastructure.Attributes.Roles;

// Object detail models that the services and controllers name without importing their namespace
global using Mimerex.WebApp.Models.AM.Object.Detail;
// The grid classes, which grids in other namespaces name without importing theirs
global using Mimerex.WebApp.Models.Grid;
