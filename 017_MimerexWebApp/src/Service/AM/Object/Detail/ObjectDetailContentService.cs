/*
 * Builds the content model for one tab of an object detail view. The header service first works
 * out which tab is active from the requested tab name, type and mode. The tab detail factory then
 * builds that tab's model from the partly filled content model. For a properties tab, the
 * comment-for-recipient flag is copied onto the result afterwards.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces;
using Mimerex.WebApp.Service.AM.Object.Detail.Interfaces;

namespace Mimerex.WebApp.Service.AM.Object.Detail;

/// <summary>
/// Immutable service creates content model for object detail.
/// </summary>
public class ObjectDetailContentService : IObjectDetailContentService
{
    private IObjectHeaderDetailService _objectHeaderDetailService;
    private IObjectTabDetailFactory _objectTabDetailFactory;
    
    public ObjectDetailContentService(IObjectHeaderDetailService objectHeaderDetailService, IObjectTabDetailFactory objectTabDetailFactory)
    {
        _objectHeaderDetailService = objectHeaderDetailService;
        _objectTabDetailFactory = objectTabDetailFactory;
    }

    public async Task<ObjectDetailContentModel> GetDetailContentModelAsync(int id, string tab, string type, DetailTabMode tabMode, bool isCommentForRecipientUsed, CancellationToken cancellationToken)
    {
        // Custom tabs are recognised only by the name prefix, and a null tab throws here before
        // any service is called.
        bool isCustomTab = tab.StartsWith(DetailBaseHeaderModel.CustomTabNamePrefix);

        var headerDetail = await _objectHeaderDetailService.GetHeaderDetailModelAsync(id, tab, type, tabMode, false, isCustomTab, cancellationToken);

        ObjectDetailContentModel model = new ObjectDetailContentModel { Id = id, TabMode = tabMode, ActiveTab = headerDetail.ActiveTab };
        // Id, TabMode and ActiveTab must already be set, because the factory picks its builder by
        // ActiveTab and the builders read the id.
        model.TabDetail = await _objectTabDetailFactory.CreateTabDetailAsync(model, cancellationToken);
        if (model.TabDetail is ObjectDetailPropertiesTabModel propertiesTab)
            propertiesTab.IsCommentForRecipientUsed = isCommentForRecipientUsed;

        return model;
    }    
}
