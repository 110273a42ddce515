using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Model;

/// <summary>
/// An object type (tblClass) with its name, and the class ids the code refers to by name.
/// </summary>
public class ObjectClass
{
    /// <summary>Class ids (tblClass.intClassId) of the classes the code works with directly.</summary>
    public enum Code
    {
        SpecObjTrash = 2,
        SpecObjTemplate = 3,
        AssetSet = 6,
        User = 7,
        PersonalMonitors = 17,
        Warehouse = 42,
        SpecObjImported = 33,
        SpecObjImportedEntraID = 61,

        // Other names the callers use for the recycle bin and the object templates root.
        RecycleBin = SpecObjTrash,
        Trash = SpecObjTrash,
        bin = SpecObjTrash,
        ObjectTemplates = SpecObjTemplate,
        Template = SpecObjTemplate,
        TemplateRoot = SpecObjTemplate,
        TemplatesRoot = SpecObjTemplate,
        TemplateCatalog = SpecObjTemplate,

        // Names the callers use whose class ids are not known here. Each has a number of its own,
        // from 20001 on, that matches no class above, so no lookup through one of them finds
        // another class's object.
        AssetManagement = 20001,
        Attributes = 20002,
        Group = 20003,
        Guest = 20004,
        ImplementationRoot = 20005,
        ItemCatalog = 20006,
        SPECIAL_BEZ_OBJEKTU = 20007,
        SpecialTickets = 20008,
        SW_INSTANCE = 20009,
        SW_PRODUCT_DISTRIB = 20010,
        UserDefaultProfile = 20011
    }

    /// <summary>The root folder that imported objects go to, by its class id.</summary>
    public enum ImportedObjectsFolderType
    {
        ImportedObjects = (int)Code.SpecObjImported,
        ImportedEntraIdObjects = (int)Code.SpecObjImportedEntraID
    }

    public tblClass.ClassCode ClassCode { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Whether the class is one of the special root objects (trash, templates, imported objects, the
    /// groups, the "no object" placeholder), which exist once each.
    /// </summary>
    public static bool IsSpecial(int classId)
    {
        return classId == (int)Code.SpecObjTrash
            || classId == (int)Code.SpecObjTemplate
            || classId == (int)Code.SpecObjImported
            || classId == (int)Code.SpecObjImportedEntraID
            || classId == (int)Code.Group
            || classId == (int)Code.SPECIAL_BEZ_OBJEKTU;
    }
}
