/*
 * Base tab content: the partial view Path and a NewPage flag.
 */
namespace Mimerex.WebApp.Models.Detail
{
    public class DetailBaseTabDetailModel
    {
        public bool NewPage { get; set; }
        public string Path { get; set; }
    }
}
