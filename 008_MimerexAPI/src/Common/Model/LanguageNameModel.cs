/*
 * Pairs an integer Id with a Name string, as plain data.
 */
namespace Mimerex.API.Common.Model
{
    public class LanguageNameModel
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
