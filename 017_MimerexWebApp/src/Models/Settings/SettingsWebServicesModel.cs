/*
 * Gathers the web service settings form: service URLs and visibility flags from DbProperty and the
 * current user, plus the OCR and Document Intelligence settings when built with configuration.
 * Save writes only the two URLs, and only for administrators when settings are not hidden.
 */
using Mimerex.API.Common;
using Microsoft.Extensions.Configuration;

namespace Mimerex.WebApp.Models.Settings;

public class SettingsWebServicesModel
{
	// Keys of the form's summary messages for the OCR and Document Intelligence checks; never filled.
	public string AzureComputerVisionServiceSummary { get; set; }
	public string DocumentIntelligenceSummary { get; set; }

	public string CustomAppsServiceUrl { get; set; }

	public string RestApiUrl { get; set; }

	public bool IsAdmin { get; set; }

	public bool SaaS_HideSettings { get; set; }

	public bool ShowRestApiUsageInfo { get; set; }

	public OCRSettings OCR { get; set; }

	public DocumentIntelligenceSettings DocumentIntelligence { get; set; }

	public SettingsWebServicesModel()
	{
		CustomAppsServiceUrl = DbProperty.CustomAppsWebServiceUrl;
		RestApiUrl = DbProperty.RestApiUrl;
		IsAdmin = WebApp.Infrastructure.PersonPrincipal.CurrentPerson.IsAdmin();
		SaaS_HideSettings = DbProperty.SaaS_HideSettings;
		// Shown only when neither the Helpdesk nor the Document module is activated.
		ShowRestApiUsageInfo = !Mimerex.API.Common.Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.Helpdesk) && !Mimerex.API.Common.Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.Document);
	}

	/// <summary>
	/// Chaining to the parameterless constructor fills the base fields before the two service
	/// settings are loaded.
	/// </summary>
	public SettingsWebServicesModel(IConfiguration configuration) : this()
	{
		OCR = new OCRSettings().Load(configuration);
		DocumentIntelligence = new DocumentIntelligenceSettings().Load(configuration);
	}

	public void Save()
	{
		// OCR and DocumentIntelligence are not written here; they are saved through their own
		// CheckEndSave methods.
		if (WebApp.Infrastructure.PersonPrincipal.CurrentPerson.IsAdmin() && !DbProperty.SaaS_HideSettings)
		{
			DbProperty.CustomAppsWebServiceUrl = CustomAppsServiceUrl;
			DbProperty.RestApiUrl = RestApiUrl;
		}
	}
}
