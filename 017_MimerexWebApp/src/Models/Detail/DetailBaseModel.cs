/*
 * Abstract base for detail models: a string Id, name, detail type, selected tab, and overridable
 * empty-state icon and text.
 */
namespace Mimerex.WebApp.Models.Detail
{
    public abstract class DetailBaseModel
    {
        public virtual string EmptyDetailIconName { get; set; }
        public virtual string EmptyDetailText { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public DetailType Type { get; set; }
        public string Tab { get; set; }
    };

}
