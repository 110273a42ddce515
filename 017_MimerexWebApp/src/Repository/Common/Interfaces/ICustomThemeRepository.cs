/*
 * Declares storing custom theme properties; Delete takes no arguments, and Insert and Update each
 * take one edit item.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Settings;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface ICustomThemeRepository
{
    void Delete();
    IEnumerable<CustomThemeProperty> Get();
    void Update(CustomThemeEditItem property);
    void Insert(CustomThemeEditItem property);
}
