/*
 * Pairs a view path with the model object passed to it.
 */
namespace Mimerex.WebApp.Models.Detail
{
    public class DetailBaseHeaderAdditionalSectionModel
    {
        public string Path { get; set; }
        public object Model { get; set; }
    }
}
