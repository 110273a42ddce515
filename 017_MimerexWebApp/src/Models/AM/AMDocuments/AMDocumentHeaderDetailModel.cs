/*
 * Builds the header of the document detail: the header record, the tab list with URLs and icons,
 * and the active tab. LoadHeader must run before the tabs exist, since LoadTabs reads the Id and
 * detail model it sets. The general and attachments tabs are always present. The objects and
 * licenses tabs depend on the document folder flags, the document type and module activation.
 */
using System;
using System.Linq;
using Mimerex.WebApp.Models.Detail;
using System.Collections.Generic;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure;
using Mimerex.API.AM.Model;
using Mimerex.API.Common;
using Mimerex.Global;

namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentHeaderDetailModel : DetailBaseHeaderModel
    {
        public AMDocumentDetailInfoModel AMDocumentDetail { get; set; }
        IAMDocumentService amDocumentService;

        public AMDocumentHeaderDetailModel(IAMDocumentService amDocumentService)
        {
            this.amDocumentService = amDocumentService;
        }

        public void LoadHeader (int id, string tab)
        {
            LoadHeader(new AMDocumentDetailInfoModel(id, amDocumentService, false),tab);
        }
        /// <summary>
        /// Id and AMDocumentDetail are set first because LoadTabs reads both, and Tabs must exist
        /// before SetActiveTab checks the requested name against them.
        /// </summary>
        public void LoadHeader(AMDocumentDetailInfoModel model, string tab)
        {
            Id = model.Document.id;
            AMDocumentDetail = model;
            Header = new AMDocumentDetailHeaderModel(AMDocumentDetail);
            Tabs = LoadTabs();
            SetActiveTab(tab);
        }

        private void SetActiveTab (string tab)
        {
            // A requested tab is kept only if a tab with that name was built; otherwise general is
            // used. For example, "licenses" on a transfer protocol has no tab, so "general"
            // becomes active.
            ActiveTab = !string.IsNullOrEmpty(tab) && Tabs.Any(t => t.Name == tab) ? tab : AMDocumentDetailContentModel.TAB_GENERAL;
            Tabs.Map(t => {
                t.Active = t.Name == ActiveTab;
                return true;
            });
        }

        public override List<DetailBaseTabModel> LoadTabs(bool loadCustomTabs = false)
        {
            var generalTab = new DetailBaseTabModel("general", Localization.General, GetURl(Id, AMDocumentDetailContentModel.TAB_GENERAL), DetailTabMode.Communication, new TabIcon("info_20_regular"));
            var documentsTab = new DetailBaseTabModel("attachments", Localization.Attachments, GetURl(Id, AMDocumentDetailContentModel.TAB_FILES), DetailTabMode.Communication, new TabIcon("attach_20_regular")) { ShowTabCount = true };
            var objectsTab = new DetailBaseTabModel("objects", Localization.Objects, GetURl(Id, AMDocumentDetailContentModel.TAB_OBJECTS), DetailTabMode.Communication, new TabIcon("phone_laptop_20_regular")) { ShowTabCount = true };
            var licensesTab = new DetailBaseTabModel("licenses", Localization.Licenses, GetURl(Id, AMDocumentDetailContentModel.TAB_LICENSES), DetailTabMode.Communication, new TabIcon("certificate_20_regular")) { ShowTabCount = true };

            var result = new List<DetailBaseTabModel> { generalTab, documentsTab };

            if (AMDocumentDetail.DocumentFolder.Objects)
            {
                result.Add(objectsTab);
            }

            // The licenses tab needs all three conditions: the folder allows software licenses,
            // the document is not a transfer protocol, and the software licence module is
            // activated.
            if (AMDocumentDetail.DocumentFolder.SwLicenses && AMDocumentDetail.DocumentType != AMDocumentTypes.TransferProtocol && Activation.IsModuleActivated(ModuleInfo.ModuleId.ModuleId_SwLicences))
            {
                result.Add(licensesTab);
            }

            return result;
        }

        /// <summary>
        /// Builds the URL of the AMDocument Index action, with id and tab as route values.
        /// </summary>
        public string GetURl(int id, string tab)
        {
            return UrlHelper.Action("Index", "AMDocument", new { id, tab });
        }
    }
}
