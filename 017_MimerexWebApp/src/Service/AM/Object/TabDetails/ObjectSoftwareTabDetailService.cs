/*
 * Builds the software tab model for an object, choosing between a per-computer software grid and
 * an overview grid. The object is first asked for a computer id. If one exists, the computer grid
 * is used; otherwise the object's class decides whether it is shown as a computer set or a group.
 */
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces;

namespace Mimerex.WebApp.Service.AM.Object.TabDetails;

/// <summary>
/// Immutable service creates software tab detail model
/// </summary>
public class ObjectSoftwareTabDetailService : IObjectTabDetailService
{
    private IObjectService _objectService;
    public ObjectSoftwareTabDetailService(IObjectService objectService)
    {
        _objectService = objectService;
    }

    public string TabName => "software";
 
    public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(ObjectDetailContentModel model, CancellationToken cancellationToken)
    {
        // When the Permissions flag is off, id is forced to 0, so the method skips all lookups and
        // returns the model built from id alone.
        int id = ObjectDetailSoftwareTabModel.Permissions ? model.Id : 0;
        if (id > 0)
        {
            int computerId = await _objectService.GetComputerIdAsync(id, cancellationToken);
            if (computerId > 0)
                return new ObjectDetailSoftwareTabModel(id, new ObjectSoftwareGrid(computerId), ObjectDetailSoftwareTabModel.SoftwareObjectType.Computer);
           
            ObjectSoftwareOverviewGrid grid = new ObjectSoftwareOverviewGrid(id);
            var nodeDetail = await _objectService.GetByIdOrNotExistsCachedAsync(id, cancellationToken);
            // Only class id 7 gives ComputerSet; any other class, or a null node, gives Group.
            ObjectDetailSoftwareTabModel.SoftwareObjectType type = nodeDetail != null && nodeDetail.lintClassId == 7 ? ObjectDetailSoftwareTabModel.SoftwareObjectType.ComputerSet : ObjectDetailSoftwareTabModel.SoftwareObjectType.Group;
            return new ObjectDetailSoftwareTabModel(id, grid, type);
        }

        return new ObjectDetailSoftwareTabModel(id);
    }
}
