/*
 * Loads and saves the web app's appearance settings: the public URL, company logo, home page
 * background image, default theme, and whether users may change theme. Get reads document ids and
 * flags from DbProperty inside a connection scope. Save writes the URL only for administrators
 * when settings are not hidden. It then handles the logo and background by saving any uploaded
 * file through the temporary documents store, removing the previously referenced document and
 * pointing the DbProperty id at the new one. Finally it stores the theme choice.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Mimerex.API;
using Mimerex.WebApp.Models.Common;
using Mimerex.API.Context;
using Microsoft.AspNetCore.Http;
using Mimerex.WebApp.Service.Common.Interfaces;

using Mimerex.Context;
using Mimerex.Global;
using Mimerex.WebApp.Models.Grid;
using System.Dynamic;
using System.Net;
using System.Transactions;

using lName = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Models.Settings;

public class SettingsWebAppModel
{
	public string WebAppUrl { get; set; }

	public tDocument Background { get; set; }

	public tDocument CompanyLogo { get; set; }

	public ThemeColor Theme { get; set; } = new ThemeColor(true);

	public bool LogoWasDeleted { get; set; } = false;

	public bool AllowUsersToChangeTheme { get; set; }

	public int SelectedTheme { get; set; }

	public bool? SetDefaultBackgroundImage { get; set; }

	/// <summary>
	/// Looked up on every read rather than stored with the model.
	/// </summary>
	public int MainPageSectionId
	{
		get { return tHdSection.GetHomePageSectionId(); }
	}

	public static SettingsWebAppModel Get()
	{
		var model = new SettingsWebAppModel();

		using (ConnectionScope.Get())
		{
			model.WebAppUrl = DbProperty.WebAppUrl;
			model.Background = tDocument.Get(DbProperty.WebApp_HomePage_BackgroundImageDocumentId);
			model.CompanyLogo = tDocument.Get(DbProperty.WebApp_CompanyLogo_BackgroundImageDocumentId);
			model.SelectedTheme = DbProperty.WebApp_DefaultThemeId;
			model.AllowUsersToChangeTheme = DbProperty.WebApp_AllowThemeChange;
			model.LogoWasDeleted = false;
		}

		return model;
	}

	public static bool Save(SettingsWebAppModel model, IFormFile file_logo, IFormFile file_background)
	{
		var temporaryStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();

		// Only the URL is gated by this check; the settings after it are written regardless.
		if (PersonPrincipal.CurrentPerson.IsAdmin() && !DbProperty.SaaS_HideSettings)
		{
			string webAppUrl = model.WebAppUrl;
			if (!string.IsNullOrEmpty(webAppUrl) && webAppUrl.EndsWith("/"))
			{
				webAppUrl = webAppUrl.Substring(0, webAppUrl.Length - 1);
			}

			DbProperty.WebAppUrl = webAppUrl ?? string.Empty;
		}


		// A deleted logo takes precedence over an uploaded file. With no file and no deletion, the
		// logo is left untouched.
		if (!model.LogoWasDeleted)
		{
			if (file_logo != null)
			{
				// The file is staged under a fresh key. documentId keeps the id from the last
				// staged file, and stays 0 if none is returned.
				var key = Guid.NewGuid();
				temporaryStore.Add(key, new tDocument(file_logo), file_logo.OpenReadStream());

				int documentId = 0;
				var files = temporaryStore.GetFiles(key);
				foreach (var fileKey in files.Keys)
				{
					documentId = files[fileKey].SaveAttachments(tAct.HtmlObjectType.CompanyLogo);
				}

				// The old document is removed only after the new one has been saved, so an
				// exception while saving leaves the old logo referenced.
				var old = tDocument.Get(DbProperty.WebApp_CompanyLogo_BackgroundImageDocumentId);
				if (old != null)
				{
					tDocument.Remove(old);
				}

				DbProperty.WebApp_CompanyLogo_BackgroundImageDocumentId = documentId;

				InvalidateClientCachedImgs();
			}
		}
		else
		{
			var old = tDocument.Get(DbProperty.WebApp_CompanyLogo_BackgroundImageDocumentId);
			if (old != null)
			{
				tDocument.Remove(old);
			}

			DbProperty.WebApp_CompanyLogo_BackgroundImageDocumentId = 0;

			InvalidateClientCachedImgs();
		}

		// null leaves the background as it is. true resets the id to 0 without removing the old
		// document. false changes it only when a file was uploaded.
		if (model.SetDefaultBackgroundImage != null)
		{
			if (model.SetDefaultBackgroundImage == true)
			{
				DbProperty.WebApp_HomePage_BackgroundImageDocumentId = 0;

			}
			else if (file_background != null)
			{
				var key = Guid.NewGuid();
				temporaryStore.Add(key, new tDocument(file_background), file_background.OpenReadStream());

				int documentId = 0;
				var files = temporaryStore.GetFiles(key);
				foreach (var fileKey in files.Keys)
				{
					documentId = files[fileKey].SaveAttachments(tAct.HtmlObjectType.MainPageBackground);
				}

				var old = tDocument.Get(DbProperty.WebApp_HomePage_BackgroundImageDocumentId);
				if (old != null)
				{
					// Failing to remove the old background is reported as a 404
					// CustomHttpException naming the old document, and the id is then not updated.
					try
					{
						tDocument.Remove(old);
					}
					catch
					{
						throw new CustomHttpException(HttpStatusCode.NotFound, String.Format(lName.DocumentDoesntExist, old));
					}
				}

				DbProperty.WebApp_HomePage_BackgroundImageDocumentId = documentId;

				InvalidateClientCachedImgs();
			}
		}

		// Theme 0 is kept only when a custom theme exists; otherwise theme 1 is stored.
		if (model.SelectedTheme == 0 && !ThemeColor.CustomThemeExists())
		{
			model.SelectedTheme = 1;
		}
		DbProperty.WebApp_DefaultThemeId = model.SelectedTheme;

		DbProperty.WebApp_AllowThemeChange = model.AllowUsersToChangeTheme;
		if (model.AllowUsersToChangeTheme == false)
		{
			// Turning theme choice off deletes the stored ThemeColor profile values.
			ProfileValue.Delete("ThemeColor");
		}

		return true;
	}

	/// <summary>
	/// Both the logo and background caches are invalidated, whichever image changed.
	/// </summary>
	private static void InvalidateClientCachedImgs()
	{
		CacheParams.Logo.InvalidateCache();
		CacheParams.MainPageBackground.InvalidateCache();
	}
}
