/*
 * Translation pairs an optional locale id with text; TranslationResponse holds a nullable success
 * flag and text.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    public class TranslationResponse
    {
        [DataMember(Name = "success")]
        public bool? Success { get; set; }
        [DataMember(Name = "text")]
        public string Text { get; set; }
    }

    public class Translation
    {
        [DataMember(Name = "localeId")]
        public int? LocaleId { get; set; }
        [DataMember(Name = "text")]
        public string Text { get; set; }
    }
}
