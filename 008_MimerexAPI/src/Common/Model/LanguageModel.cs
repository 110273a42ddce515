/*
 * Holds a language's integer Id paired with its Abbr string.
 */
namespace Mimerex.API.Common.Model
{
    public class LanguageModel
    {
        public int Id { get; set; }

        public string Abbr { get; set; }
    }
}
