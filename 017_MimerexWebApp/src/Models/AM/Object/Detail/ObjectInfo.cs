/*
 * Plain holder for the summary facts of one object, as returned by the object service's
 * GetObjectDetailInfo call in the base tab model.
 */
namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectInfo
    {
        public int ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string ClassName { get; set; }
        public bool IsSystem { get; set; }
        public bool IsInTrash { get; set; }
        public bool IsTemplate { get; set; }
        public int ClassId { get; set; }
        public int? ParentObjectId { get; set; }
        public bool IsInDiscardedAssets { get; set; }
        public string DeleteWarningMessage { get; set; }
    }
}
