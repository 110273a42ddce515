/*
 * Holds the Document Intelligence form state and moves it between configuration, DbProperty
 * storage and the form. Load reads the configuration defaults and the stored values to decide
 * whether a usable default exists and whether custom values are in use, and puts
 * KeyUnchangedSentinel in Key in place of a stored key. CheckEndSaveAsync later reads those same
 * flags to decide what to validate, store and test. Custom values are written to DbProperty before
 * the service test runs, and they are cleared again if the test fails.
 */
using Mimerex.API.AI;
using Mimerex.API.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Mimerex.WebApp.Models.Settings;

public class DocumentIntelligenceSettings : ExternalServiceSettings
{
	public string EndpointUrl { get; set; }

	public string Key { get; set; }

	public async Task<bool> CheckEndSaveAsync(IConfiguration configuration, CancellationToken cancellationToken)
	{
		var enabled = IsEnabled;
		if (enabled)
		{
			var saveKey = Key;
			var saveEndpointUrl = EndpointUrl;

			// Custom values are validated when the user picked them or no usable default exists.
			// Otherwise nulls are stored, which Load reads as no custom values.
			if (CustomSelected || !HasDefault)
			{
				// An untouched key field still holds the sentinel, so it is swapped for the stored
				// key. Invalid input returns false before anything is written.
				if (saveKey == KeyUnchangedSentinel) saveKey = DbProperty.DocumentIntelligence_Key;
				if (String.IsNullOrEmpty(saveKey) || String.IsNullOrEmpty(saveEndpointUrl) || !Uri.IsWellFormedUriString(saveEndpointUrl, UriKind.Absolute))
				{
					return false;
				}

				DbProperty.DocumentIntelligence_Enabled = true;
				DbProperty.DocumentIntelligence_Key = saveKey;
				DbProperty.DocumentIntelligence_EndpointUrl = saveEndpointUrl;

				// TestAsync receives no key or URL as arguments, so the values are stored first. A
				// failed test leaves the service disabled with both values cleared, and returns
				// false.
				var success = await DocumentIntelligence.TestAsync(cancellationToken);
				if (!success)
				{
					DbProperty.DocumentIntelligence_Enabled = false;
					DbProperty.DocumentIntelligence_Key = null;
					DbProperty.DocumentIntelligence_EndpointUrl = null;
					return false;
				}
			}
			else
			{
				saveKey = null;
				saveEndpointUrl = null;

				DbProperty.DocumentIntelligence_Key = saveKey;
				DbProperty.DocumentIntelligence_EndpointUrl = saveEndpointUrl;
			}
		}
		else
		{
			DbProperty.DocumentIntelligence_Key = null;
			DbProperty.DocumentIntelligence_EndpointUrl = null;
		}

		DbProperty.DocumentIntelligence_Enabled = enabled;

		return true;
	}

	public DocumentIntelligenceSettings Load(IConfiguration configuration)
	{
		var defaultKey = configuration["DocumentIntelligenceKey"];
		var defaultEndpointUrl = configuration["DocumentIntelligenceEndpointUrl"];
		IsEnabled = DbProperty.DocumentIntelligence_Enabled;
		HasDefault = !String.IsNullOrEmpty(defaultKey) && !String.IsNullOrEmpty(defaultEndpointUrl) && Uri.IsWellFormedUriString(defaultEndpointUrl, UriKind.Absolute);
		var hasCustom = DbProperty.DocumentIntelligence_Key != null && DbProperty.DocumentIntelligence_EndpointUrl != null;
		// Stored values that equal both configuration defaults count as the default choice. For
		// example, a stored key and URL matching DocumentIntelligenceKey and
		// DocumentIntelligenceEndpointUrl give CustomSelected false, and Key and EndpointUrl stay
		// unset.
		CustomSelected = hasCustom && (defaultKey != DbProperty.DocumentIntelligence_Key || defaultEndpointUrl != DbProperty.DocumentIntelligence_EndpointUrl);
		if (CustomSelected)
		{
			Key = !String.IsNullOrEmpty(DbProperty.DocumentIntelligence_Key) ? KeyUnchangedSentinel : null;
			EndpointUrl = DbProperty.DocumentIntelligence_EndpointUrl;
		}

		return this;
	}
}
