global using Mimerex.API.Common.Model.Database;
