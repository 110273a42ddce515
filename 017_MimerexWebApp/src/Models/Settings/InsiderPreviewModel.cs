/*
 * Exposes the insider preview setting from DbProperty as the model's Enabled flag.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Models.Settings;

public class InsiderPreviewModel
{
	public bool Enabled { get; set; }

	public static InsiderPreviewModel Get()
	{
		var model = new InsiderPreviewModel();
		model.Enabled = DbProperty.InsiderPreview;
		return model;
	}
}
