/*
 * Turns a tree purpose, whether rights are in use and whether the user is an admin into the
 * display switches an object tree reads. The constructor first sets every switch to its default.
 * Each purpose case then overrides only what differs. The Templates and New cases ask the objects
 * service for the root object ids.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Models.Objects
{
    public class ObjectTreeDisplayProperties
    {
        public bool ShowAllObjects { get; set; }
        public bool ShowHidden { get; set; }
        public bool ShowDiscardedAssets { get; set; }
        public bool ShowRequiredPropAlert { get; set; }
        public bool ShowTemplates { get; set; }
        public bool IncludeTemplatesRoot { get; set; }
        public string TreeRootName { get; set; }
        public IEnumerable<int> RootIDs { get; set; }

        public ObjectTreeDisplayProperties(ObjectTreePurpose objectsTreePurpose, bool usingRights, bool isAmAdmin)
        {
            ShowAllObjects = false;
            ShowHidden = false;
            ShowDiscardedAssets = true;
            ShowTemplates = false;
            ShowRequiredPropAlert = false;
            TreeRootName = null;
            RootIDs = null;
            IncludeTemplatesRoot = false;

            // Resolved before the switch, although only the Templates and New cases use it.
            var objectsService = DIContainerAccessor.Get<IObjectsService>();

            switch (objectsTreePurpose)
            {
                case ObjectTreePurpose.Default:
                    ShowRequiredPropAlert = true;

                    // Without rights, hidden objects show only for an admin. With rights they are
                    // shown whatever isAmAdmin is. Move repeats this rule below.
                    if (!usingRights)
                    {
                        ShowHidden = isAmAdmin;
                        break;
                    }

                    ShowHidden = true;
                    break;

                case ObjectTreePurpose.Move:
                    // The label is the localized root name wrapped in angle brackets, e.g.
                    // "<Root>" when the resource reads "Root".
                    TreeRootName = "<" + Localization.TreeRoot + ">";

                    if (!usingRights)
                    {
                        ShowHidden = isAmAdmin;
                        break;
                    }

                    ShowHidden = true;
                    break;

                case ObjectTreePurpose.Templates:
                    ShowHidden = true;
                    ShowTemplates = true;
                    ShowAllObjects = false;
                    // RootIDs stays null for the other purposes. Here it restricts the roots to
                    // objects of class 3, while New below uses classes 3 and 43.
                    RootIDs = objectsService.GetObjectIdsByClassIds([3]);
                    break;

                case ObjectTreePurpose.Request:
                    // Request keeps every default: discarded assets shown and all other switches
                    // off.
                    break;

                case ObjectTreePurpose.Security:
                    ShowAllObjects = true;
                    ShowTemplates = true;
                    ShowHidden = true;
                    // Security is the only purpose that sets IncludeTemplatesRoot, alongside
                    // showing all objects, templates and hidden ones.
                    IncludeTemplatesRoot = true;
                    break;

                case ObjectTreePurpose.New:
                    ShowHidden = true;
                    RootIDs = objectsService.GetObjectIdsByClassIds([3, 43]);
                    break;

                case ObjectTreePurpose.Links:
                    // Links is the only purpose that hides discarded assets.
                    ShowDiscardedAssets = false;
                    break;
            }
        }
    }
}
