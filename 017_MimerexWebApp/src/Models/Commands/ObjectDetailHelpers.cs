/*
 * Defines parameter objects for commands on an object's detail tabs. ObjectDetailHelper holds the
 * shared state: the target objects and classes, parent and copied ids, and page and context-menu
 * flags. Each derived class adds its own selection or permission fields. Every tab constructor
 * wraps one object id and one class id into single-entry lists, turns a null class id into 0 and
 * sets CopiedObjectId to 0 instead of null. The parameterless constructors leave those lists null
 * and every flag false, so code that fills an instance through setters must supply the lists
 * itself.
 */
using System.Collections.Generic;

using static Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailSoftwareTabModel;

namespace Mimerex.WebApp.Models.Commands
{
    /// <summary>
    /// When set by any tab constructor in this file, ObjectIds and ClassIds each hold exactly one
    /// entry.
    /// </summary>
    public class ObjectDetailHelper
    {
        public List<int> ObjectIds { get; set; }
        public int? ParentObjectId { get; set; }
        public int? CopiedObjectId { get; set; }
        public List<int> ClassIds { get; set; }
        public bool ShowCommandsInContextMenu { get; set; }
        public bool IsDetailOpened { get; set; } //for wheather is displyed object detail
        public bool MultipleSelection { get; set; }
        public bool IsOnNewPage { get; set; }
        public bool CommandsForDetail { get; set; }
        public bool IsTemplate { get; set; }
        public bool TicketList { get; set; }
    }

    /// <summary>
    /// Adds the property being edited and a modify right to the shared state.
    /// </summary>
    public class ObjectDetailPropertiesHelper : ObjectDetailHelper
    {
        public int PropertyId { get; set; }
        public bool CanModify { get; set; }

        public ObjectDetailPropertiesHelper() { }

        /// <summary>
        /// This is the only tab constructor that sets IsDetailOpened to true; it also clears
        /// CanModify and PropertyId explicitly. For example, a null classId gives ClassIds [0].
        /// </summary>
        public ObjectDetailPropertiesHelper(int objectId, int? classId, bool isOnNewPage, bool isTemplate = false)
        {
            this.ObjectIds = new List<int>() { objectId };
            this.ClassIds = new List<int>() { classId.GetValueOrDefault() };
            this.PropertyId = 0;
            this.ParentObjectId = null;
            this.CanModify = false;
            this.CopiedObjectId = 0;
            this.ShowCommandsInContextMenu = false;
            this.IsOnNewPage = isOnNewPage;
            this.IsDetailOpened = true;
            this.MultipleSelection = false;
            this.CommandsForDetail = false;
            this.IsTemplate = isTemplate;
        }
    }

    /// <summary>
    /// Adds a ticket count and a ticket id.
    /// </summary>
    public class ObjectDetailRelatedTicketsHelper : ObjectDetailHelper
    {
        public int TicketsCount { get; set; }
        public int TicketId { get; set; }

        public ObjectDetailRelatedTicketsHelper() { }

        /// <summary>
        /// Starts with zero tickets and ticket id 0; IsTemplate and IsDetailOpened stay false.
        /// </summary>
        public ObjectDetailRelatedTicketsHelper(int objectId, int? classId, bool isOnNewPage)
        {
            this.ObjectIds = new List<int>() { objectId };
            this.ParentObjectId = null;
            this.CopiedObjectId = 0;
            this.ClassIds = new List<int>() { classId.GetValueOrDefault() };
            this.ShowCommandsInContextMenu = false;
            this.IsOnNewPage = isOnNewPage;
            this.TicketsCount = 0;
            this.TicketId = 0;
            this.CommandsForDetail = false;
        }
    }

    /// <summary>
    /// Adds whether attachments exist and counts of items, editable items and deletable items.
    /// </summary>
    public class ObjectDetailDiaryHelper : ObjectDetailHelper
    {
        public bool HasAttachments { get; set; }
        public int ItemsCount { get; set; }
        public int EditableCount { get; set; }
        public int DeletableCount { get; set; }

        public ObjectDetailDiaryHelper() { }

        /// <summary>
        /// Starts with no attachments and zero counts; IsTemplate is the only optional argument and
        /// defaults to false.
        /// </summary>
        public ObjectDetailDiaryHelper(int objectId, int? classId, bool isOnNewPage, bool isTemplate = false)
        {
            this.ObjectIds = new List<int>() { objectId };
            this.ParentObjectId = null;
            this.CopiedObjectId = 0;
            this.ClassIds = new List<int>() { classId.GetValueOrDefault() };
            this.ShowCommandsInContextMenu = false;
            this.IsOnNewPage = isOnNewPage;
            this.HasAttachments = false;
            this.CommandsForDetail = false;
            this.IsTemplate = isTemplate;
        }
    }

    /// <summary>
    /// Adds license and installation action flags, a recognition flag, a discarded-or-recycle-bin
    /// flag and a SoftwareObjectType from the statically imported tab model.
    /// </summary>
    public class ObjectDetailSoftwareHelper : ObjectDetailHelper
    {
        public bool AssignLicense { get; set; }
        public bool MoveLicense { get; set; }
        public bool UnassignLicense { get; set; }
        public bool RemoveInstallation { get; set; }

        public bool SendForRecognition { get; set; }

        public bool IsInDiscardedAssetsOrRecycleBin { get; set; }

        public SoftwareObjectType ObjectType { get; set; }

        public ObjectDetailSoftwareHelper() { }

        /// <summary>
        /// Among the license actions, only AssignLicense starts enabled.
        /// </summary>
        public ObjectDetailSoftwareHelper(int objectId, int? classId, bool isOnNewPage, bool isComputer, bool isInDiscardedAssetsOrRecycleBin)
        {
            this.ObjectIds = new List<int>() { objectId };
            this.ParentObjectId = null;
            this.CopiedObjectId = 0;
            this.ClassIds = new List<int>() { classId.GetValueOrDefault() };
            this.ShowCommandsInContextMenu = false;
            this.IsOnNewPage = isOnNewPage;
            this.CommandsForDetail = false;
            this.AssignLicense = true;
            this.MoveLicense = false;
            this.UnassignLicense = false;
            this.RemoveInstallation = false;
            this.IsInDiscardedAssetsOrRecycleBin = isInDiscardedAssetsOrRecycleBin;

            // isComputer takes precedence over classId. With classId 7, isComputer true gives
            // Computer and isComputer false gives User; any other class id, including null, gives
            // Other.
            if (isComputer)
                ObjectType = SoftwareObjectType.Computer;
            else
            {
                switch (classId)
                {
                    case 7:
                        ObjectType = SoftwareObjectType.User;
                        break;
                    default:
                        ObjectType = SoftwareObjectType.Other;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Adds a selection flag and the object and document-folder change permissions.
    /// </summary>
    public class ObjectDetailAttachmentsHelper : ObjectDetailHelper
    {
        public bool AnySelection { get; set; }
        public bool HasObjectChangePermission { get; set; }
        public bool HasAnyDocumentFolderChangePermission { get; set; }

        public ObjectDetailAttachmentsHelper() { }

        /// <summary>
        /// Takes both permission flags from the caller and starts with no selection.
        /// </summary>
        public ObjectDetailAttachmentsHelper(int objectId, int? classId, bool isOnNewPage, bool hasObjectChangePermission, bool hasAnyDocumentFolderChangePermission)
        {
            this.ObjectIds = new List<int>() { objectId };
            this.ParentObjectId = null;
            this.CopiedObjectId = 0;
            this.ClassIds = new List<int>() { classId.GetValueOrDefault() };
            this.ShowCommandsInContextMenu = false;
            this.IsOnNewPage = isOnNewPage;
            this.CommandsForDetail = false;
            AnySelection = false;
            HasObjectChangePermission = hasObjectChangePermission;
            HasAnyDocumentFolderChangePermission = hasAnyDocumentFolderChangePermission;
        }
    }

    /// <summary>
    /// Adds the selected child objects, their classes and count, and whether they are shown as a
    /// tree.
    /// </summary>
    public class ObjectDetailChildObjectsHelper : ObjectDetailHelper
    {
        public List<int> SelectedObjectIds { get; set; }
        public List<int> SelectedClassIds { get; set; }
        public int SelectedCount { get; set; }
        public bool IsTree { get; set; }

        public ObjectDetailChildObjectsHelper() { }

        /// <summary>
        /// Enables context-menu commands and starts with empty selection lists. The layout is
        /// stored inverted, so isTable false yields IsTree true.
        /// </summary>
        public ObjectDetailChildObjectsHelper(int objectId, int? classId, bool isOnNewPage, bool isTable)
        {
            this.ObjectIds = new List<int>() { objectId };
            this.ParentObjectId = null;
            this.CopiedObjectId = 0;
            this.ClassIds = new List<int>() { classId.GetValueOrDefault() };
            this.ShowCommandsInContextMenu = true;
            this.IsOnNewPage = isOnNewPage;
            this.SelectedObjectIds = new List<int>();
            this.SelectedClassIds = new List<int>();
            this.SelectedCount = 0;
            this.IsTree = !isTable;

            this.CommandsForDetail = false;
        }
    }

    /// <summary>
    /// Adds the selected objects, edges and classes for the relations view.
    /// </summary>
    public class ObjectDetailRelationsHelper : ObjectDetailHelper
    {
        public List<int> SelectedObjectIds { get; set; }
        public List<string> SelectedEdgeIds { get; set; }
        public List<int> SelectedClassIds { get; set; }

        public bool IsTable { get; set; }

        public ObjectDetailRelationsHelper() { }

        /// <summary>
        /// Mirrors the child-objects constructor, but stores IsTable as passed and adds
        /// SelectedEdgeIds, whose ids are strings rather than ints.
        /// </summary>
        public ObjectDetailRelationsHelper(int objectId, int? classId, bool isOnNewPage, bool isTable)
        {
            this.ObjectIds = new List<int>() { objectId };
            this.ParentObjectId = null;
            this.CopiedObjectId = 0;
            this.ClassIds = new List<int>() { classId.GetValueOrDefault() };
            this.ShowCommandsInContextMenu = true;
            this.IsOnNewPage = isOnNewPage;
            this.SelectedObjectIds = new List<int>();
            this.SelectedEdgeIds = new List<string>();
            this.SelectedClassIds = new List<int>();

            this.CommandsForDetail = false;
            this.IsTable = isTable;
        }
    }
}
