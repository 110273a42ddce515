/*
 * Records the outcome of a physical asset check on an object's properties and passes asset counts,
 * localized notifications and notification receivers straight through from the asset check
 * repository. Save writes all of its property updates inside one transaction. Each update skips
 * history but writes an audit trail. The object's template decides which optional properties are
 * written.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.AM;

public class AssetCheckService : IAssetCheckService
{
    private readonly IAssetCheckRepository assetCheckRepository;
    private readonly IObjectService objectService;

    public AssetCheckService(
        IAssetCheckRepository assetCheckRepository,
        IObjectService objectService)
    {
        this.assetCheckRepository = assetCheckRepository;
        this.objectService = objectService;
    }

    public int AssetsCount(int userNodeId, IEnumerable<int> statusIds) =>
        assetCheckRepository.AssetsCount(userNodeId, statusIds);

    public List<AssetCheckNotificationLocale> GetLocalizedNotifications() =>
        assetCheckRepository.GetLocalizedNotifications();

    public List<AssetCheckReceivers> GetNotificationReceivers() =>
        assetCheckRepository.GetNotificationReceivers();

    public void Save(int objectId, bool? found, string note, string reason)
    {
        // The template id is read inside the transaction, and every update below commits together
        // at the end.
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            scope.BeginTransaction();

            var templateId = objectService.GetByIdOrNotExists(objectId).lintClassId;

            // A null found leaves the found flag, reason and check date alone, and only the note
            // is saved.
            if (found != null)
            {
                // The found flag takes the value-list entry with behavior id 2 when found and 3
                // when not. If no such entry exists, FirstOrDefault gives null and null is
                // written.
                var foundValues = API.AM.ObjectProperty.GetValueList(0, 178);
                API.AM.ObjectProperty.Update(objectId, API.Common.Model.Database.tblKind.KindCode.MarkLastFoundYesNo, found.Value
                    ? foundValues.FirstOrDefault(x => x.KindValueBehaviorId == 2)?.txtValue
                    : foundValues.FirstOrDefault(x => x.KindValueBehaviorId == 3)?.txtValue,
                    saveHistory: false, saveAuditTrail: true);
                
                // The reason is written whenever found is set and the template has the field, even
                // when the asset was found and the reason is null.
                if (API.AM.ObjectProperty.TemplateContains(templateId, API.Common.Model.Database.tblKind.KindCode.ReasonForNotFound))
                    API.AM.ObjectProperty.Update(objectId, API.Common.Model.Database.tblKind.KindCode.ReasonForNotFound, reason, saveHistory: false, saveAuditTrail: true);

                // Only a positive result moves the last-checked date, and it is set to today with
                // no time part.
                if (found.Value)
                    API.AM.ObjectProperty.Update(objectId, API.Common.Model.Database.tblKind.KindCode.LastCheckedDate, DateTime.Today, saveHistory: false, saveAuditTrail: true);
            }

            // The note is saved whether or not found is set, as long as the template has the
            // check-note property.
            if (API.AM.ObjectProperty.TemplateContains(templateId, API.Common.Model.Database.tblKind.KindCode.CheckNote))
                API.AM.ObjectProperty.Update(objectId, API.Common.Model.Database.tblKind.KindCode.CheckNote, note, saveHistory: false, saveAuditTrail: true);

            scope.CommitTransaction();
        }
    }
}
