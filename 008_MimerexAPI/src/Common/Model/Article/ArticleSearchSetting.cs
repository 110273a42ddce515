using Microsoft.Kiota.Abstractions.Authentication;

namespace Mimerex.API.Common.Model.Article;

/// <summary>
/// Represents settings for searching an article.
/// </summary>
public class ArticleSearchSetting
{
    /// <summary>
    /// Authentication provider the search will use.
    /// </summary>
    public IAuthenticationProvider AuthenticationProvider { get; set; }

    /// <summary>
    /// Text to search. 
    /// </summary>
    public string SearchText { get; set; } = string.Empty;
    /// <summary>
    /// ID of person the search will be performed for.
    /// </summary>
    public int PersonId { get; set; }
    /// <summary>
    /// ID of section to search in.
    /// </summary>
    public int? SectionId { get; set; }
    /// <summary>
    /// Whether search will be performed on subordinate sections of <see cref="SectionId"/>.
    /// Default value is <c>false</c>.
    /// </summary>
    public bool IncludeSubordinate { get; set; }
    /// <summary>
    /// Whether search will be performed in root section. Default value is <c>false</c>.
    /// </summary>
    public bool SearchInRoot { get; set; }
    /// <summary>
    /// Whether it is semantic search.
    /// </summary>
    public bool IsSemanticSearch { get; set; }
    /// <summary>
    /// The count of found records.
    /// </summary>
    public int TopCount { get; set; }
    /// <summary>
    /// The percetntage of similiarity with semantic search.
    /// </summary>
    public double? SimilarityPercent { get; set; }
}
