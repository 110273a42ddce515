/*
 * Wraps an IntegratedAuthenticationGrid that the constructor creates, so Grid starts non-null.
 */
namespace Mimerex.WebApp.Models.Settings;

public class SettingsIntegratedAuthenticationModel
{
	public SettingsIntegratedAuthenticationModel()
	{
		Grid = new IntegratedAuthenticationGrid();
	}

	public IntegratedAuthenticationGrid Grid { get; set; }
}
