/*
 * Gets, creates or updates, and deletes a single CustomThemeEditItem; none of the three takes an
 * id.
 */
using Mimerex.WebApp.Models.Settings;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface ICustomThemeService
    {
        void Delete();
        void UpdateOrCreate(CustomThemeEditItem model);
        CustomThemeEditItem Get();
    }
}
