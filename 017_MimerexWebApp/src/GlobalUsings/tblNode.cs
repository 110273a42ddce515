// Table classes that 008 holds too: 008's row class is the one type; 017's Models.tblNode adds its queries to it as static members
global using tblNode = Mimerex.API.Common.Model.Database.tblNode;
