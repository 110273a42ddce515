using Mimerex.API.AM.Model;

namespace Mimerex.WebApp.Models.Commands;

/// <summary>
/// Class ids of the special root objects (recycle bin, templates root, imported objects), which
/// are no real objects and have no template to edit.
/// </summary>
public enum ObjectsWithoutTemplate
{
    SpecObjTrash = (int)ObjectClass.Code.SpecObjTrash,
    SpecObjTemplate = (int)ObjectClass.Code.SpecObjTemplate,
    SpecObjImported = (int)ObjectClass.Code.SpecObjImported,
    SpecObjImportedEntraID = (int)ObjectClass.Code.SpecObjImportedEntraID
}
