/*
 * View models for advanced settings: a page wrapping an AdvancedGrid, and a form to add or edit
 * one named setting from AdvancedModel.EditableProperties. The repository constructor copies every
 * editable property's current value into Properties and preloads Value for the requested name.
 * GetProperties turns the same list into dropdown options sorted by name.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Models.Admin.Settings;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Text.Json;
using Mimerex.WebApp.Models;
using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.WebApp.ViewModels.Admin.Settings;

public class AdvancedViewModel
{
    public AdvancedViewModel()
    {
        Grid = new AdvancedGrid();
    }
    
    public AdvancedGrid Grid { get; set; }
}

public class AddAdvancedSettingViewModel
{
    public string Name { get; set; }
    public string Value { get; set; }

    public List<PropertyJsonHelper> Properties { get; } = new();

    /// <summary>
    /// Returns true only when Value parses as JSON whose root is an object or an array. Null or
    /// empty gives false, and so does a scalar such as 42 or "on". Any parse exception is caught
    /// and treated as false.
    /// </summary>
    public bool IsJson
    {
        get
        {
            if (string.IsNullOrEmpty(Value))
                return false;
            try
            {
                using var document = JsonDocument.Parse(Value);
                return document.RootElement.ValueKind is JsonValueKind.Object or JsonValueKind.Array;
            }
            catch
            {
                return false;
            }
        }
    }

    public AddAdvancedSettingViewModel()
    {
        
    }

    public AddAdvancedSettingViewModel(IPropertyRepository propertyRepository, string propertyName = null)
    {
        Name = propertyName;
        foreach (var prop in AdvancedModel.EditableProperties)
        {
            var value = prop.GetPropertyValue(propertyRepository);

            Properties.Add(new PropertyJsonHelper() { Name = prop.DbName, Value = value });
            // If no DbName matches, or propertyName is null, Value stays null.
            if (prop.DbName == propertyName)
            {
                Value = value;
            }
        }
    }

    public IEnumerable<SelectListItem> GetProperties(string selected)
    {
        var allProps = new List<SelectListItem>();

        allProps.AddRange(AdvancedModel.EditableProperties.OrderBy(prop => prop.DbName).Select(o => new SelectListItem()
        {
            Selected = o.DbName == selected,
            Value = o.DbName,
            Text = o.DbName,
        }));

        return allProps;
    }


    public struct PropertyJsonHelper
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
