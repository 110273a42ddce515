/*
 * Holds a folder id and whether it was newly created.
 */
namespace Mimerex.API.AM.Model.Detection
{
    public class Folder
    {
        public int Id { get; set; }
        public bool NewlyCreated { get; set; }
    }
}
