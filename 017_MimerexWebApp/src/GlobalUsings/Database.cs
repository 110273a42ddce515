// `Database.X` in 017 names 017's table classes (Models/Database), also from namespaces outside Mimerex.WebApp.Models.
global using Database = Mimerex.WebApp.Models.Database;
