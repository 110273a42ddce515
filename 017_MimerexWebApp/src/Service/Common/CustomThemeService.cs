/*
 * Reads, saves and deletes the custom colour theme, keeping a cached copy for two hours. Get turns
 * the stored name/value rows into one edit item and reports "no theme" as null when the primary
 * colour is empty. Every write clears the cached copy and invalidates CacheParams.CustomTheme, so
 * the next Get reloads from the repository.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using System;
using System.Linq;
namespace Mimerex.WebApp.Service.Common
{
    public class CustomThemeService : ICustomThemeService
    {
        public ICustomThemeRepository customThemeRepository = new CustomThemeRepository();

        private string CustomTheme_CacheId = "CustomTheme";

        public void Delete()
        {
            customThemeRepository.Delete();
            CacheParams.CustomTheme.InvalidateCache();
            // Deleting the theme also resets the default theme id to 1 and removes the
            // "ThemeColor" profile values.
            DbProperty.WebApp_DefaultThemeId = 1;
            CacheUtil.RemoveItem(CustomTheme_CacheId);
            ProfileValue.Delete("ThemeColor", (string)null, null, 0, false);
        }

        public CustomThemeEditItem Get()
        {
            CustomThemeEditItem customThemeEditItem = CacheUtil.GetOrCreateCachedItem(CustomTheme_CacheId, new Func<CustomThemeEditItem>(GetTheme), TimeSpan.FromHours(2));
            // An item with an empty primary colour is still cached, so repeated Get calls skip the
            // repository until the entry expires or is removed.
            return string.IsNullOrEmpty(customThemeEditItem.PrimaryColor) ? null : customThemeEditItem;
        }

        private CustomThemeEditItem GetTheme()
        {
            CustomThemeEditItem customThemeEditItem = new CustomThemeEditItem();
            var data = customThemeRepository.Get();
            // Any colour name missing from the rows stays null on the item.
            if (data.Any())
            {
                customThemeEditItem.PrimaryColor = data.FirstOrDefault(x => x.Name == "PrimaryColor")?.Value;
                customThemeEditItem.DarkColor1 = data.FirstOrDefault(x => x.Name == "DarkColor1")?.Value;
                customThemeEditItem.DarkColor2 = data.FirstOrDefault(x => x.Name == "DarkColor2")?.Value;
                customThemeEditItem.DarkColor3 = data.FirstOrDefault(x => x.Name == "DarkColor3")?.Value;
                customThemeEditItem.LightColor1 = data.FirstOrDefault(x => x.Name == "LightColor1")?.Value;
                customThemeEditItem.LightColor2 = data.FirstOrDefault(x => x.Name == "LightColor2")?.Value;
                customThemeEditItem.LightColor3 = data.FirstOrDefault(x => x.Name == "LightColor3")?.Value;
            }
            return customThemeEditItem;
        }

        public void UpdateOrCreate(CustomThemeEditItem model)
        {
            CacheParams.CustomTheme.InvalidateCache();
            // Insert is chosen whenever Get finds no primary colour, even if other colour rows
            // exist. Get may answer from the cached copy.
            if (Get() == null)
                customThemeRepository.Insert(model);
            else
                customThemeRepository.Update(model);

            // Removing the entry makes the next Get reload the values just saved.
            CacheUtil.RemoveItem(CustomTheme_CacheId);
        }
    }
}
