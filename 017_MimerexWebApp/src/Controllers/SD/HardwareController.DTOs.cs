/*
 * Data shapes for hardware nodes: each node has an id, name, untyped image and a list of named
 * string properties, each flagged for whether its value is a price.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Controllers.SD;

public class HwNode
{
    public int Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Not initialized here, so it stays null until a list is assigned.
    /// </summary>
    public List<HwNodeProperty> Properties { get; set; }
    public object Image { get; set; }
}

public class HwNodeProperty
{
    public string Name { get; set; }
    public string Value { get; set; }
    public bool IsPrice { get; set; }

    public HwNodeProperty() { }

    public HwNodeProperty(string name, string value, bool isPrice)
    {
        Name = name;
        Value = value;
        IsPrice = isPrice;
    }
}
