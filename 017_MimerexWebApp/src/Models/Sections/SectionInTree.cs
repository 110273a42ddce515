/*
 * A recursive tree node with lower-case property names for a section tree. It has pairs of similar
 * names, such as id and key, name and title, and isFolder and folder, which are separate
 * properties and must each be set on their own.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Sections;

public class SectionInTree
{
    /// <summary>
    /// A new node has an empty child list rather than null.
    /// </summary>
    public List<SectionInTree> children { get; set; } = [];

    /// <summary>
    /// Starts as true, so access must be cleared explicitly.
    /// </summary>
    public bool hasCurrentUserAccess { get; set; } = true;

    public SectionInTree() { }

    public int id { get; set; }

    public string? icon { get; set; }

    public bool isParent { get; set; }

    public string? color { get; set; }

    public int? targetSectionId { get; set; }

    public bool sectionRemoved { get; set; }

    public int? pId { get; set; }

    public bool drop { get; set; }

    public string? name { get; set; }

    public int? tileType { get; set; }

    public bool isFolder { get; set; }

    public int? defaultTemplateId { get; set; }

    public string? sHdSectionNewHdTicketUrl { get; set; }

    public bool homePage { get; set; }

    public bool showMore { get; set; }

    public bool hasUserSla { get; set; }

    public int key { get; set; }

    public string? title { get; set; }

    public bool folder { get; set; }

    public bool lazy { get; set; }

    public string? tooltip { get; set; }

    /// <summary>
    /// Nullable, so an unset value stays null rather than false.
    /// </summary>
    public bool? showInServiceCatalog { get; set; }
}
