namespace Mimerex.API.Common.Model
{
	/// <summary>
	/// Parameter set for search service. 
	/// </summary>
	public class ArticleSearchSetting
	{
		/// <summary>
		/// Authentication provider. Use this object if you want to define AuthenticationProvider manualy. Usefull for web service.
		/// </summary>
		public Microsoft.Kiota.Abstractions.Authentication.IAuthenticationProvider AuthenticationProvider { get; set; }

		/// <summary>
		/// Person id of logged user. Used for restriction of visibility on single knowledge article
		/// </summary>
		public int PersonId { get; set; }


		/// <summary>
		/// Condition for filtering by section id
		/// </summary>
		public int? SectionId { get; set; }

		/// <summary>
		/// Condition for filtering by person responsibility regions
		/// </summary>
		public bool IncludeSubordinate { get; set; }
		/// <summary>
		/// "Some searches were carried out in random sections, when the correct section was in the root.
		/// With the “Search in root” setting it is possible to exclude the root section from the search range."
		/// </summary>
		public bool SearchInRoot { get; set; }

		/// <summary>
		/// Fulltext search uses SQL statement with LIKE 
		/// Semantic search uses search by vectors => is much better when search for cases when the search words are similar to searching text
		/// </summary>
		public bool IsSemanticSearch { get; set; }

		/// <summary>
		/// The number of results to return; nothing here enforces a lower or upper bound.
		/// </summary>
		public int TopCount { get; set; }

		/// <summary>
		/// User defined text
		/// </summary>
		public string SearchText { get; set; } = string.Empty;

	}
}
