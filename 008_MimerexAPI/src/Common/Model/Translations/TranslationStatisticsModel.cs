using System;

namespace Mimerex.API.Common.Model.Translations;
 /// <summary>
    /// Represents druring statistics
 /// </summary>
 public class TranslationStatisticsModel
 {
    /// <summary>
    /// Gets or sets when the request started
    /// </summary>
    public DateOnly Date { get; set; }
    /// <summary>
    /// Gets or sets the number of chars to translate for the day
    /// </summary>
    public int Chars { get; set; }
 }
