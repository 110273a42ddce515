/*
 * Stores one custom colour theme through the repository and serves it from a two-hour cache under
 * the key "CustomTheme". Get gathers the named colour rows into one edit item and treats a theme
 * with no primary colour as absent, returning null. UpdateOrCreate uses that null to choose
 * between insert and update. Both it and Delete invalidate CacheParams.CustomTheme and remove the
 * cached item, so the next Get reads the repository again.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Repository.Common;
using System;
using System.Linq;

namespace Mimerex.WebApp.Service.Common.Implementation
{
  public class CustomThemeService : ICustomThemeService
  {
    public ICustomThemeRepository customThemeRepository = new CustomThemeRepository();
    private string CustomTheme_CacheId = "CustomTheme";

    public void Delete()
    {
      customThemeRepository.Delete();
      CacheParams.CustomTheme.InvalidateCache();
      // Deleting the theme also resets the default theme id to 1 and removes the "ThemeColor"
      // profile value.
      DbProperty.WebApp_DefaultThemeId = 1;
      CacheUtil.RemoveItem(CustomTheme_CacheId);
      ProfileValue.Delete("ThemeColor", null, null, 0);
    }

    public CustomThemeEditItem Get()
    {
      var customTheme = CacheUtil.GetOrCreateCachedItem(CustomTheme_CacheId, GetTheme, TimeSpan.FromHours(2));
      if (string.IsNullOrEmpty(customTheme.PrimaryColor))
      {
        //empty theme if PrimaryColor is not set
        return null;
      }
      return customTheme;
    }

    private CustomThemeEditItem GetTheme()
    {
      var theme = new CustomThemeEditItem();
      var themeCollection = this.customThemeRepository.Get();
      if (themeCollection.Any())
      {
        // Each colour is found by its property's own name, and a missing row leaves that property
        // null. An empty collection yields an item with every colour null, which Get then reports
        // as null.
        theme.PrimaryColor = themeCollection.FirstOrDefault(x => x.Name == nameof(theme.PrimaryColor))?.Value;
        theme.DarkColor1 = themeCollection.FirstOrDefault(x => x.Name == nameof(theme.DarkColor1))?.Value;
        theme.DarkColor2 = themeCollection.FirstOrDefault(x => x.Name == nameof(theme.DarkColor2))?.Value;
        theme.DarkColor3 = themeCollection.FirstOrDefault(x => x.Name == nameof(theme.DarkColor3))?.Value;
        theme.LightColor1 = themeCollection.FirstOrDefault(x => x.Name == nameof(theme.LightColor1))?.Value;
        theme.LightColor2 = themeCollection.FirstOrDefault(x => x.Name == nameof(theme.LightColor2))?.Value;
        theme.LightColor3 = themeCollection.FirstOrDefault(x => x.Name == nameof(theme.LightColor3))?.Value;
      }
      return theme;
    }


    public void UpdateOrCreate(CustomThemeEditItem model)
    {
      CacheParams.CustomTheme.InvalidateCache();
      // Existence is judged through Get, so a stored theme whose PrimaryColor is empty takes the
      // Insert branch.
      if (this.Get() == null)
      {
        this.customThemeRepository.Insert(model);
      }
      else
      {
        this.customThemeRepository.Update(model);
      }
      CacheUtil.RemoveItem(CustomTheme_CacheId);
    }
  }
}
