/*
 * Defines two form models for object templates. One creates a template, with an optional source
 * template and parent. The other edits one or more templates whose ids arrive as a single string.
 * Both carry an ObjectTypeModel that starts as a new instance, plus a flag for creating a new
 * object type.
 */
using Mimerex.WebApp.Mappers;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Objects
{
    public class NewObjectTemplateModel
    {
        public bool IsFromModal { get; set; }
        public int? TemplateId { get; set; }
        public bool CreateNewObjectType { get; set; }
        public int? ParentId { get; set; }
        public ObjectTypeModel ObjectType { get; set; } = new ObjectTypeModel();

        public NewObjectTemplateModel()
        {
        }
    }

    public class EditObjectTemplateModel
    {
        public int? TypeId { get; set; }
        public string TemplateIds { get; set; }
        public bool Multiselect { get; set; }
        public bool DefaultTemplate { get; set; }
        public bool CreateNewObjectType { get; set; }
        public bool IsSingleTemplate { get; set; }
        /// <summary>
        /// Editing the object type is allowed unless a caller turns it off. Every other flag here
        /// starts as false.
        /// </summary>
        public bool CanEditObjectType { get; set; } = true;
        public ObjectTypeModel ObjectType { get; set; } = new ObjectTypeModel();

        public EditObjectTemplateModel()
        {
        }
    }
}
