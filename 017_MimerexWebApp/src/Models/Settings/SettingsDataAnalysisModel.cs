/*
 * Copies the analysis database name, server and enabled flag between DbProperty and this model.
 * Get reads all three; Save writes them back and always reports true.
 */
using Mimerex.API.Common;

namespace Mimerex.WebApp.Models.Settings;

public class SettingsDataAnalysisModel
{
	public string? Database { get; set; }

	public bool Enabled { get; set; }

	public string? Server { get; set; }

	public static SettingsDataAnalysisModel Get()
	{
		var model = new SettingsDataAnalysisModel
		{
			Database = DbProperty.AnalysisDatabase,
			Enabled = DbProperty.AnalysisEnabled,
			Server = DbProperty.AnalysisServer
		};

		return model;
	}

	public static bool Save(SettingsDataAnalysisModel model)
	{
		DbProperty.AnalysisDatabase = model.Database;
		DbProperty.AnalysisEnabled = model.Enabled;
		DbProperty.AnalysisServer = model.Server;

		return true;
	}
}
