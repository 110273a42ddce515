/*
 * Carries a kind id, the object and class ids being edited, a modify right, an optional parent,
 * and page and template flags.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Commands
{
    public class EditPropertyValueHelper
    {
        public int KindId { get; set; }
        public List<int> ObjectIds { get; set; }
        public List<int> ClassIds { get; set; }
        public bool CanModify { get; set; }
        public int? ParentObjectId { get; set; }
        public bool IsOnNewPage { get; set; }
        public bool IsTemplate { get; set; }
    }
}
