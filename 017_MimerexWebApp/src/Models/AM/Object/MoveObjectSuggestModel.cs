/*
 * Data carrier for one suggestion when picking where to move an object, holding its icon, path,
 * cores and computer or template flags.
 */
namespace Mimerex.WebApp.Models.AM.Object
{
    public class MoveObjectSuggestModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? ImgId { get; set; }
        public string Path { get; set; }
        public string Cores { get; set; }
        public bool IsComputer { get; set; }
        public bool IsDefaultTemplate { get; set; }
    }
}
