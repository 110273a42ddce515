/*
 * Holds an object type's name, icon, computer flag, type id and name template. Builds the
 * variables that can go into that template: one fixed ObjectType entry plus one entry per template
 * property of the type, sorted by display text.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.Objects;

public class ObjectTypeModel
{
    public string Name { get; set; }
    public int? IconId { get; set; }
    public bool Computer { get; set; }
    public int TypeId { get; set; }
    
    public string ObjectNameTemplate { get; set; }
    /// <summary>
    /// Computed on every read, so each access reloads the type's template properties.
    /// </summary>
    public List<NestedDropdownListItem> ObjectNameTemplateVariables => GetNameTemplateVariables();

    public ObjectTypeModel() { }

    /// <summary>
    /// Sorting by display text means the ObjectType entry is not always first. Each property entry
    /// uses the property's column name for the placeholder and its txtName as the shown text.
    /// </summary>
    public List<NestedDropdownListItem> GetNameTemplateVariables()
    {
        var templateVariables = new List<NestedDropdownListItem>()
        {
            new NestedDropdownListItem(TemplateExtensions.Wrap("ObjectType"), Resources.Localization.ObjectType)
        };
        
        var properties = ObjectProperty.GetTemplateProperties(TypeId);
        foreach(tblKind prop in properties)
        {
            templateVariables.Add(new NestedDropdownListItem(ObjectTemplateNameVariable.FullString(prop.ColumnName), prop.txtName));
        }
        
        return templateVariables.OrderBy(x => x.Text).ToList();
    }
}
