/*
 * Holds the OCR service form state, including the date from which documents are processed, and
 * moves it between configuration, DbProperty storage and the form. Load derives HasDefault and
 * CustomSelected from the configuration defaults and the stored values, and puts
 * KeyUnchangedSentinel in Key in place of a stored key. CheckEndSave uses those flags to validate
 * and store the key, endpoint and start date. No service call is made; only the shape of the input
 * is checked.
 */
using Mimerex.API;
using Mimerex.API.AI;
using Mimerex.API.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;

namespace Mimerex.WebApp.Models.Settings;

public class OCRSettings : ExternalServiceSettings
{
	public CustomDateTimeModel StartDate { get; set; }

	public string EndpointUrl { get; set; }

	public string Key { get; set; }

	public bool CheckEndSave(IConfiguration configuration)
	{
		if (this.IsEnabled)
		{
            var saveKey = Key;
            var saveEndpointUrl = EndpointUrl;
			// When the default is chosen, nulls are stored instead of a key and endpoint.
			if (!CustomSelected && HasDefault)
			{
				saveKey = null;
				saveEndpointUrl = null;
			}
			else
			{
				// A key field still holding the sentinel is swapped for the stored key. Invalid
				// input returns false before anything is written.
				if (saveKey == KeyUnchangedSentinel) saveKey = DbProperty.AzureComputerVision_Key;
				if (String.IsNullOrEmpty(saveKey) || String.IsNullOrEmpty(saveEndpointUrl) || !Uri.IsWellFormedUriString(saveEndpointUrl, UriKind.Absolute))
				{
					return false;
				}
			}

			// Changing the start date clears the stored AzureComputerVision_FromDocumentId.
			if (StartDate.Value != DbProperty.OcrProcessingFromDate)
			{
				DbProperty.AzureComputerVision_FromDocumentId = null;
			}

			DbProperty.OcrProcessingFromDate = StartDate.Value;
            DbProperty.AzureComputerVision_Key = saveKey;
            DbProperty.AzureComputerVision_EndpointUrl = saveEndpointUrl;
		}
		else
		{
			// Disabling clears the date, the from-document id, the key and the endpoint together.
			DbProperty.OcrProcessingFromDate = null;
			DbProperty.AzureComputerVision_FromDocumentId = null;
			DbProperty.AzureComputerVision_Key = null;
			DbProperty.AzureComputerVision_EndpointUrl = null;
		}

		DbProperty.AzureComputerVision_Enabled = this.IsEnabled;

		return true;
	}

	public OCRSettings Load(IConfiguration configuration)
	{
		var defaultKey = configuration["AzureComputerVisionKey"];
		var defaultEndpointUrl = configuration["AzureComputerVisionEndpointUrl"];
		// Without a stored date, the form starts at today's UTC date.
		var date = DbProperty.OcrProcessingFromDate ?? DateTime.UtcNow.Date;
        StartDate = new CustomDateTimeModel(date, true, true){NoTimezoneConversion = true};
        this.IsEnabled = DbProperty.AzureComputerVision_Enabled;
		HasDefault = !String.IsNullOrEmpty(defaultKey) && !String.IsNullOrEmpty(defaultEndpointUrl) && Uri.IsWellFormedUriString(defaultEndpointUrl, UriKind.Absolute);
		var hasCustom = DbProperty.AzureComputerVision_Key != null && DbProperty.AzureComputerVision_EndpointUrl != null;
		CustomSelected = hasCustom && (defaultKey != DbProperty.AzureComputerVision_Key || defaultEndpointUrl != DbProperty.AzureComputerVision_EndpointUrl);
		if (CustomSelected)
		{
			Key = !String.IsNullOrEmpty(DbProperty.AzureComputerVision_Key) ? KeyUnchangedSentinel : null;
			EndpointUrl = DbProperty.AzureComputerVision_EndpointUrl;
		}

		return this;
	}
}
