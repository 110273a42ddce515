/*
 * Holds the Azure OpenAI form state and moves it between configuration, DbProperty storage and the
 * form. Load sets HasDefault, CustomSelected and a sentinel in Key. CheckAndSave validates custom
 * values, stores nulls when the default is chosen or the service is off, and writes the enabled
 * flag last.
 */
using Mimerex.API;
using Mimerex.API.AI;
using Mimerex.API.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;

namespace Mimerex.WebApp.Models.Settings;

public class OpenAISettings : ExternalServiceSettings
{
	public string Url { get; set; }

	public string Key { get; set; }

	public bool CheckAndSave(IConfiguration configuration)
	{
		if (IsEnabled)
		{
			string saveKey = Key;
			string saveUrl = Url;
			// This is the only failure path: an empty key or URL, or a URL that is not absolute,
			// returns false with nothing written.
			if (CustomSelected || !HasDefault)
			{
				if (saveKey == KeyUnchangedSentinel) saveKey = DbProperty.AzureOpenAI_Key;
				if (String.IsNullOrEmpty(saveKey) || String.IsNullOrEmpty(saveUrl) || !Uri.IsWellFormedUriString(saveUrl, UriKind.Absolute))
				{
					return false;
				}
			}
			else
			{
				saveKey = null;
				saveUrl = null;
			}

			DbProperty.AzureOpenAI_Key = saveKey;
			DbProperty.AzureOpenAI_Url = saveUrl;
		}
		else
		{
			DbProperty.AzureOpenAI_Key = null;
			DbProperty.AzureOpenAI_Url = null;
		}

		DbProperty.AzureOpenAI_Enabled = IsEnabled;

		return true;
	}

	public OpenAISettings Load(IConfiguration configuration)
	{
		var defaultKey = configuration["AzureOpenAIKey"];
		var defaultUrl = configuration["AzureOpenAIUrl"];
		IsEnabled = DbProperty.AzureOpenAI_Enabled;
		HasDefault = !String.IsNullOrEmpty(defaultKey) && !String.IsNullOrEmpty(defaultUrl) && Uri.IsWellFormedUriString(defaultUrl, UriKind.Absolute);
		var hasCustom = DbProperty.AzureOpenAI_Key != null && DbProperty.AzureOpenAI_Url != null;
		// Custom values count as selected only when both are stored and at least one differs from
		// its configuration default.
		CustomSelected = hasCustom && (defaultKey != DbProperty.AzureOpenAI_Key || defaultUrl != DbProperty.AzureOpenAI_Url);
		if (CustomSelected)
		{
			Key = !String.IsNullOrEmpty(DbProperty.AzureOpenAI_Key) ? KeyUnchangedSentinel : null;
			Url = DbProperty.AzureOpenAI_Url;
		}

		return this;
	}
}
