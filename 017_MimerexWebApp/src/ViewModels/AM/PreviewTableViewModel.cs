/*
 * Carries the count, object, optional parent and new-object command type for a preview table.
 */
namespace Mimerex.WebApp.ViewModels.AM
{
    public class PreviewTableViewModel
    {
        public int Count { get; set; }

        public int ObjectId { get; set; }

        public int? ParentObjectId { get; set; }

        public Mimerex.API.AM.Model.NewObjectType CommandType { get; set; }
    }
}
