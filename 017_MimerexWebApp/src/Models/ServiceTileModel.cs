/*
 * Plain data for one service tile; Icon starts as an empty TileIconModel so it is never null until
 * a caller replaces it.
 */
using Mimerex.API.Common.Model.Database;
using HtmlAgilityPack;

namespace Mimerex.WebApp.Models
{
	public class ServiceTileModel
	{
		public int Id { get; set; }

		public TileIconModel Icon { get; set; } = new TileIconModel();

		public bool Selected { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }
		public string DescriptionHtml { get; set; }

		public string CustomUrl { get; set; }

		public int? TargetServiceId { get; set; }

		public bool IsFolder { get; set; }

		public bool IsTargetFolder { get; set; }
		public bool IsHomePageLink { get; set; }
	}
}
