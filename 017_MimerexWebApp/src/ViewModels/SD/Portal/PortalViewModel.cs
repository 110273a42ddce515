/*
 * Holds the blocks a service portal page renders: home blocks for services, tickets, assets, news
 * and knowledge, plus service-level blocks used with a selected ServiceId. The three
 * unsigned-asset values sit in backing fields whose setters rebuild AssetsBlock, so the asset
 * block matches the latest combination after each setter call.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.SD.Portal;

namespace Mimerex.WebApp.ViewModels.SD.Portal
{
    public class PortalViewModel
    {
        public BlockModel KnowledgeBlock { get; set; }
        public BlockModel NewsBlock { get; set; }
        public BlockModel TicketsBlock { get; set; }
        public AssetBlockModel AssetsBlock { get; set; }
        public ServicesBlockModel ServicesBlock { get; set; }
        public ServiceBreadcrumbNavigation Breadcrumbs { get; set; }

        public BlockModel ServiceKnowledgeBlock { get; set; }
        public BlockModel ServiceNewsBlock { get; set; }
        public ServiceTileModel ServiceDescription { get; set; }
        public ServicesBlockModel NestedServices { get; set; }

        public bool ShowAssetConfirmationModal { get; set; }

        /// <summary>
        /// These are backing fields for the three properties below; writing them directly would
        /// skip the AssetsBlock rebuild.
        /// </summary>
        private bool _hasAnyUnsignedDocuments;
        private int _numberOfUnsignedDocuments;
        private bool _hasAnyUnsignedAssets;

        public bool HasAnyUnsignedDocuments
        {
            get => _hasAnyUnsignedDocuments;
            set { _hasAnyUnsignedDocuments = value; RebuildAssetsBlock(); }
        }
        public int NumberOfUnsignedDocuments
        {
            get => _numberOfUnsignedDocuments;
            set { _numberOfUnsignedDocuments = value; RebuildAssetsBlock(); }
        }

        public bool HasAnyUnsignedAssets
        {
            get => _hasAnyUnsignedAssets;
            set { _hasAnyUnsignedAssets = value; RebuildAssetsBlock(); }
        }

        /// <summary>
        /// Replaces AssetsBlock with a new instance. Setting all three values in turn builds it
        /// three times, and only the last build carries every value.
        /// </summary>
        private void RebuildAssetsBlock()
        {
            AssetsBlock = new AssetBlockModel(HasAnyUnsignedAssets, HasAnyUnsignedDocuments, NumberOfUnsignedDocuments);
        }

        public int? ServiceId { get; set; }

        public bool ShowChatbot {  get; set; }

        /// <summary>
        /// Every block is created up front, so a view can read any of them without null checks even
        /// when ServiceId is null.
        /// </summary>
        public PortalViewModel(int? serviceId)
        {
            ServiceId = serviceId;

            ServicesBlock = new ServicesBlockModel(PortalBlockType.Service);
            TicketsBlock = new BlockModel(PortalBlockType.Tickets);
            // Built from the defaults false, false and 0, since no setter has run yet.
            AssetsBlock = new AssetBlockModel(HasAnyUnsignedAssets, HasAnyUnsignedDocuments, NumberOfUnsignedDocuments);
            NewsBlock = new BlockModel(PortalBlockType.News);
            KnowledgeBlock = new BlockModel(PortalBlockType.Knowledge);
            NestedServices = new ServicesBlockModel(PortalBlockType.Service);
            ServiceNewsBlock = new BlockModel(PortalBlockType.News);
            ServiceKnowledgeBlock = new BlockModel(PortalBlockType.Knowledge);
        }

        /// <summary>
        /// Read from DbProperty on every access rather than stored.
        /// </summary>
        public int BackgroundId => DbProperty.WebApp_HomePage_BackgroundImageDocumentId;

    }
}
