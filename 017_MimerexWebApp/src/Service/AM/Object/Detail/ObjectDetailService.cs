/*
 * Supplies the pieces an object detail page needs: the page model with the object's display name,
 * the default tab name, and the command set for the active tab. Object data comes from the cached
 * object lookup, and user rights and settings come from the current person. Commands come from the
 * commands wrapper service, which receives a tab-specific helper holding the object id, class id,
 * page flags and any permissions checked beforehand. The public methods share no state and can be
 * called in any order.
 */
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.AM.Object.Detail.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Models.Detail;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Service.AM.Object.Detail;

/// <summary>
/// Service creates details data for object detail view.
/// </summary>
public class ObjectDetailService : IObjectDetailService
{
    public ObjectDetailService(IObjectsService objectsService, IObjectService objectService, IObjectRightService objectRightService, ICurrentPersonService currentPersonService, IDocumentFolderService documentFolderService, ICommandsWrapperService commandsWrapperService)
    {
        _objectsService = objectsService;
        _objectService = objectService;
        _objectRightService = objectRightService;
        _currentPersonService = currentPersonService;
        _documentFolderService = documentFolderService;
        _commandsWrapperService = commandsWrapperService;
    }

    #region PUBLIC
    public async Task<CommandsWrapper> GetCommandsWrapperAsync(string tab, int objectId, int? classId, bool isNewPage, bool isTable, bool isTemplateObject, DetailTabMode tabMode, CancellationToken cancellationToken)
    {
        // Matching is exact and case-sensitive. Any name not listed, custom tab names included,
        // falls to the default branch, which uses the custom command set with the properties
        // helper.
        switch (tab)
        {
            case "relatedTickets": return _commandsWrapperService.SetCommands(CommandsForPage.ObjectDetailRelatedTickets, new ObjectDetailRelatedTicketsHelper(objectId, classId, isNewPage));
            case "diary": return _commandsWrapperService.SetCommands(CommandsForPage.ObjectDetailDiary, new ObjectDetailDiaryHelper(objectId, classId, isNewPage, isTemplateObject));
            case "childObjects": return _commandsWrapperService.SetCommands(CommandsForPage.ObjectDetailChildOjects, new ObjectDetailChildObjectsHelper(objectId, classId, isNewPage, isTable));
            // The last helper argument is true only when the detail is shown in relations mode.
            case "relations": return _commandsWrapperService.SetCommands(CommandsForPage.ObjectDetailRelations, new ObjectDetailRelationsHelper(objectId, classId, isNewPage, tabMode == DetailTabMode.Relations));
            // Software is the only branch that queries object data before choosing commands, so it
            // is the only one that awaits.
            case "software": return await GetSoftwareCommandsWrapperAsync(objectId, classId, isNewPage, cancellationToken);
            // Both checks run before the helper is built: the current person's import-attachment
            // right on this object, and whether any document folder is readable.
            case "attachments": return _commandsWrapperService.SetCommands(CommandsForPage.ObjectDetailAttachments, new ObjectDetailAttachmentsHelper(objectId, classId, isNewPage, _objectRightService.HasUserObjectRight(_currentPersonService.GetCurrentPersonId(), objectId, ObjectRight.Right.ImportAttachment), _documentFolderService.CanUserReadAnyDocumentFolder()));
            case "property": return _commandsWrapperService.SetCommands(CommandsForPage.ObjectDetailProperties, new ObjectDetailPropertiesHelper(objectId, classId, isNewPage, isTemplateObject));
            default: return _commandsWrapperService.SetCommands(CommandsForPage.ObjectDetailCustom, new ObjectDetailPropertiesHelper(objectId, classId, isNewPage, isTemplateObject));
        }
    }

    public async Task<string> GetDefaultTabNameAsync(int objectId, CancellationToken cancellationToken)
    {
        var node = await _objectService.GetByIdOrNotExistsCachedAsync(objectId, cancellationToken);
        // Templates always open on "property". A non-template object opens on "propertyCards" only
        // when the current person has insider preview enabled, and otherwise also on "property".
        return !node.IsTemplate && _currentPersonService.HasInsiderPreviewEnabled() ? "propertyCards" : "property";
    }

    /// <summary>
    /// Create object detail model
    /// </summary>
    /// <param name="id">Object id</param>
    /// <param name="tab">Detail tab name</param>
    public async Task<ObjectDetailModel> GetObjectDetailModelAsync(int? id, string tab, DetailTabMode tabMode, CancellationToken cancellationToken)
    {
        string fullName = string.Empty;
        bool isTemplate = false;
        // With a null id no lookup is made, and the model gets an empty name and isTemplate false.
        // Otherwise the name joins the localized class name and the object name, so "Monitor" and
        // "M-12" give "Monitor: M-12".
        if (id != null)
        {
            var node = await _objectService.GetByIdOrNotExistsCachedAsync(id.Value, cancellationToken);
            fullName = node.LocalizedClassName + ": " + node.txtName;
            isTemplate = node.IsTemplate;
        }
        return new ObjectDetailModel(id, tab, fullName, isTemplate, tabMode);
    }
    #endregion

    #region PRIVATE
    private async Task<CommandsWrapper> GetSoftwareCommandsWrapperAsync(int objectId, int? classId, bool isNewPage, CancellationToken cancellationToken)
    {
        // The single id is wrapped in an array because both queries take a set of ids. The flag is
        // true if at least one computer or computer set comes back for it.
        bool hasComputersOrSets = (await _objectsService.GetComputersOrComputerSetsAsync(new[] { objectId }, cancellationToken)).Any();
        bool isDiscardedAssetsOrRecycleBin = await _objectsService.IsSomeObjectInDiscardedAssetsOrRecycleBinAsync(new[] { objectId }, cancellationToken);
        return _commandsWrapperService.SetCommands(CommandsForPage.ObjectDetailSoftware, new ObjectDetailSoftwareHelper(objectId, classId, isNewPage, hasComputersOrSets, isDiscardedAssetsOrRecycleBin));
    }
    #endregion

    #region DATA
    private IObjectsService _objectsService;
    private IObjectService _objectService;
    private IObjectRightService _objectRightService;
    private ICurrentPersonService _currentPersonService;
    private IDocumentFolderService _documentFolderService;
    private ICommandsWrapperService _commandsWrapperService;
    #endregion
}
