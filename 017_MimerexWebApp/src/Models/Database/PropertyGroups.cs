using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The settings the menus read as groups: a group is a name prefix of tProperty rows
    /// ("WebApp.MainMenuHide"), its values the rows under it ("WebApp.MainMenuHide.News").
    /// </summary>
    public static class PropertyGroupsTable
    {
        extension(tProperty)
        {
            public static PropertyGroups Properties => new PropertyGroups();
        }
    }

    public class PropertyGroups
    {
        public PropertyGroup WebApp_MainMenuHide { get; } = new PropertyGroup("WebApp.MainMenuHide");

        public PropertyGroup WebApp_UserMenuHide { get; } = new PropertyGroup("WebApp.UserMenuHide");
    }

    public class PropertyGroup(string name)
    {
        /// <summary>The full names of the group's rows that are switched on.</summary>
        public IEnumerable<string> ListOfTrueValues
        {
            get
            {
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.Query<string>("SELECT sProperty FROM tProperty WHERE sProperty LIKE @prefix AND bPropertyValue = 1",
                        new { prefix = name + ".%" }, scope.Transaction).ToList();
                }
            }
        }
    }
}
