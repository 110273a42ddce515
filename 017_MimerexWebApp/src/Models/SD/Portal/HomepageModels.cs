/*
 * Models for the self-service portal homepage. BlockModel describes one content block (news,
 * knowledge, assets, tickets) and derives its title, links, CSS class, icons, badge text and
 * visibility from the block type and from whether it is tied to a service. ServicesBlockModel and
 * AssetBlockModel extend it with service tiles and unchecked-item counters. FormBlockModel instead
 * extends the new-ticket model and prepares a catalog request form for the signed-in person,
 * filling requester, section columns, signature, SLA and a default template. The breadcrumb
 * classes carry the path shown for a service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.API.SD;
using static Mimerex.Global.ModuleInfo;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Ticket;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.SD.Portal;

public class BlockModel
{
    public const int MAX_OVERALL_COUNT = 30;
    public const int MinimalAdditionalItemsCount = 5;
    /// <summary>
    /// Badge cap: 3 for a knowledge block scoped to a service, otherwise MAX_OVERALL_COUNT;
    /// CountString appends a plus sign once the tile count exceeds it.
    /// </summary>
    private int ShowBadgeCount => BlockType == PortalBlockType.Knowledge && ServiceId.HasValue ? 3 : MAX_OVERALL_COUNT;

    public List<BaseTileModel> Tiles { get; set; }
    /// <summary>
    /// A service id switches news and knowledge to their related-items titles; types without a
    /// case, such as Form, get an empty string.
    /// </summary>
    public string Name
    {
        get
        {
            return BlockType switch
            {
                PortalBlockType.News => ServiceId.HasValue ? Localization.RelatedNews : Localization.News,
                PortalBlockType.Knowledge => ServiceId.HasValue ? Localization.RelatedKnowledge : Localization.Knowledges,
                PortalBlockType.Assets => Localization.MyEntrustedAsset,
                PortalBlockType.Tickets => Localization.MyRequests,
                _ => string.Empty,
            };
        }
    }
    public PortalBlockType BlockType { get; set; }
    public int? ServiceId { get; }
    /// <summary>
    /// Only a service-scoped block rendered as a partial view is limited to 3 items; every other
    /// combination allows MAX_OVERALL_COUNT.
    /// </summary>
    public int MaxCount
    {
        get
        {
            return Response == PortalBlockResponse.PartialView && ServiceId.HasValue ? 3 : MAX_OVERALL_COUNT;
        }
    }
    /// <summary>
    /// Example: 35 news tiles give "30+", while a service-scoped knowledge block with 5 tiles gives
    /// "3+" and one with 3 tiles gives "3".
    /// </summary>
    public string CountString
    {
        get
        {
            return Tiles.Count <= ShowBadgeCount ? Tiles.Count.ToString() : $"{ShowBadgeCount}+";
        }
    }
    /// <summary>
    /// Assets visibility depends only on the asset inventory module being activated, not on tiles;
    /// other blocks hide when service-scoped and empty, and always show otherwise.
    /// </summary>
    public bool Show 
    {
        get
        {
            return BlockType switch
            {
                PortalBlockType.Assets => Activation.IsModuleActivated(ModuleId.AssetInventory),
                _ => ServiceId.HasValue ? Tiles.Any() : true,
            };
        }
    }
    public string NoElementText
    {
        get
        {
            return BlockType switch
            {
                PortalBlockType.News => Localization.YouDontHaveAnyActualNews,
                PortalBlockType.Knowledge => Localization.YouHaveNoKnowledge,
                PortalBlockType.Assets => Localization.YouHaveNoAssets,
                PortalBlockType.Tickets => Localization.YouDontHaveAnyRequests,
                _ => string.Empty,
            };
        }
    }
    public string HeadingUrl
    {
        get
        {
            return BlockType switch
            {
                PortalBlockType.News => UrlHelper.DefaultAction("Index", "News"),
                PortalBlockType.Knowledge => UrlHelper.DefaultAction("Index", "KnowledgeBase"),
                PortalBlockType.Assets => UrlHelper.DefaultAction("Detail", "Person", new { tab = "asset" }),
                PortalBlockType.Tickets => UrlHelper.DefaultAction("Index", "Tickets"),
                _ => string.Empty,
            };
        }
    }
    /// <summary>
    /// Only the assets block has a secondary link, to the person's documents tab, matching
    /// TopRightIcon; every other type returns an empty string.
    /// </summary>
    public string HeadingSecondaryUrl
    {
        get
        {
            return BlockType switch
            {
                PortalBlockType.Assets => UrlHelper.DefaultAction("Detail", "Person", new { tab = "documents" }),
                _ => string.Empty,
            };
        }
    }
    public string BlockClass
    {
        get
        {
            return BlockType switch
            {
                PortalBlockType.News => "portal__block__news",
                PortalBlockType.Knowledge => "portal__block__knowledge",
                PortalBlockType.Assets => "portal__block__assets",
                PortalBlockType.Tickets => "portal__block__tickets",
                _ => string.Empty,
            };
        }
    }
    /// <summary>
    /// Unmatched types return null here, unlike the other switches, which return an empty string.
    /// </summary>
    public string? Icon
    {
        get
        {
            return BlockType switch
            {
                PortalBlockType.News => "megaphone_20_regular",
                PortalBlockType.Knowledge => "book_open_20_regular",
                PortalBlockType.Assets => "phone_laptop_20_regular",
                PortalBlockType.Tickets => "slide_multiple_20_regular",
                _ => null,
            };
        }
    }
    public string TopRightIcon
    {
        get
        {
            return BlockType switch
            {
                PortalBlockType.Assets => "document_folder_20_regular",
                _ => string.Empty,
            };
        }
    }

    public PortalBlockResponse Response { get; set; }

    #region Constructors
    /// <summary>
    /// Initializes Tiles so CountString and Show can read Count and Any on a fresh block.
    /// </summary>
    public BlockModel()
    {
        Tiles = new List<BaseTileModel>();
    }

    /// <summary>
    /// Chains to the parameterless constructor for Tiles; ServiceId is get-only, so a constructor
    /// is the only place it can be set.
    /// </summary>
    public BlockModel(PortalBlockType type, int? serviceId = null, PortalBlockResponse response = PortalBlockResponse.PartialView)
        : this()
    {
        BlockType = type;
        ServiceId = serviceId;
        Response = response;
    }
    #endregion
}

public class ServicesBlockModel : BlockModel
{
    public List<ServiceTileModel> Services { get; set; }
    public int? ParentSectionId { get; set; }

    /// <summary>
    /// Passes only the type to the base, so ServiceId stays null and Response is PartialView; the
    /// section id is kept separately in ParentSectionId.
    /// </summary>
    public ServicesBlockModel(PortalBlockType type, int? sectionId = null)
    :base(type)
    {
        ParentSectionId = sectionId;
        Services = new List<ServiceTileModel>();
    }
}

/// <summary>
/// Declares its own BlockType and ServiceId instead of inheriting BlockModel; in both constructors
/// ServiceId receives a section id.
/// </summary>
public class FormBlockModel : NewTicketModel
{
    public ServiceTileModel Service { get; set; }
    public PortalBlockType BlockType { get; set; }
    public int? ServiceId { get; }

    /// <summary>
    /// Re-types the base view model; the explicit cast throws if the base holds a view model of
    /// another type.
    /// </summary>
    public new ViewModels.SD.Ticket.NewTicketFromCatalogViewModel ViewModel
    {
        get
        {
            return (ViewModels.SD.Ticket.NewTicketFromCatalogViewModel)base.ViewModel;
        }
        set
        {
            base.ViewModel = value;
        }
    }

    public Models.RequesterSearch.AssetTileModel Node { get; set; }

    /// <summary>
    /// Wraps an existing catalog view model; ViewModel must be assigned before Columns, since both
    /// the section id read and the Columns write go through it.
    /// </summary>
    public FormBlockModel(ViewModels.SD.Ticket.NewTicketFromCatalogViewModel viewModel)
    {
        BlockType = PortalBlockType.Form;
        ServiceId = viewModel.liHdTicketHdSectionId;
        this.ViewModel = viewModel;

        this.ViewModel.Columns = tHdSection.NewTicketTypeColumns(this.ViewModel.liHdTicketHdSectionId);
        SetShowRequestedFor();
    }
        
    /// <summary>
    /// Builds an empty catalog form for the signed-in person, seeding requester, account and
    /// shared-person data from PersonPrincipal.CurrentPerson before any section is applied.
    /// </summary>
    public FormBlockModel(PortalBlockType type, int? sectionId = null, int? selectedServiceId = null)
    {
        this.BlockType = type;
        this.ServiceId = sectionId;
        this.ViewModel = new ViewModels.SD.Ticket.NewTicketFromCatalogViewModel
        {
            Attachments = new AttachmentsModel(),
            Cost = new WorkTimeCostModel(),
            uploadGuid = Guid.Empty,
            SharedPerson = new SharedPersonModel(PersonPrincipal.CurrentPerson),
            UniqueUploadId = Guid.NewGuid(),
            RequestedForEnabled = false,
            RequesterAccountId = PersonPrincipal.CurrentPerson.liAccountId,
            IsRequesterShared = PersonPrincipal.CurrentPerson.bPersonShared,
        };
        SetRequesterId(PersonPrincipal.CurrentPersonId);
        PresetDeviceCode();

        // Custom columns, new-ticket columns and restricted object classes are loaded only when a
        // section id is given, and they read ViewModel.liHdTicketHdSectionId after SetSectionId
        // has run.
        if (sectionId.HasValue)
        {
            SetSectionId(sectionId.Value);
            CustomColumns = new CustomColumns(true, ViewModel.liHdTicketHdSectionId);
            ViewModel.Columns = tHdSection.NewTicketTypeColumns(ViewModel.liHdTicketHdSectionId);
            ViewModel.ObjectRestrictedClassIds = sectionService.GetObjectRestrictedClassIds(ViewModel.liHdTicketHdSectionId);
        }

        // A missing section id is passed as 0, both here and in the SLA check below.
        ViewModel.UserSignature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(0, sectionId.HasValue ? sectionId.Value : 0);
        // With no signature the description starts empty; otherwise it begins with a line break
        // and the signature, then runs through attachment and inline-image processing tied to
        // UniqueUploadId.
        if (string.IsNullOrEmpty(ViewModel.UserSignature))
        {
            ViewModel.UserSignature = "";
            ViewModel.RequestDescription = "";
        }
        else
        {
            ViewModel.RequestDescription = "<br />" + ViewModel.UserSignature;
            tAct.GetAttachmentsNotImagesWithCID(ViewModel.RequestDescription, ViewModel.RequestDescription, new List<tDocument>(), out string bodyAfter);
            ViewModel.RequestDescription = bodyAfter;
            ViewModel.RequestDescription = AttachmentHelper.InsertIntextImageTemporaryToHtml(ViewModel.RequestDescription, ViewModel.UniqueUploadId);
        }

        // pokud je slaId = 0 nebo osoba nemá sla urče se sla typu
        if (ViewModel.liHdTicketSlaId == 0 || !tPerson.HasSla(PersonPrincipal.CurrentPersonId, sectionId.HasValue ? sectionId.Value : 0, ViewModel.liHdTicketSlaId))
        {
            // When no default SLA is found the id falls back to 0.
            tSla sla = tSla.GetDefaultSla(ViewModel.liHdTicketUserPersonId, ViewModel.liHdTicketHdSectionId, 0);
            ViewModel.liHdTicketSlaId = sla == null ? 0 : sla.iSlaId;
        }

        FillFormDataWithTemplate(sectionId, selectedServiceId);
    }

    /// <summary>
    /// Chooses which default ticket template to apply. When a selected service differs from the
    /// section, its template wins and Section's is the fallback; if neither has one nothing is
    /// applied. Example: sectionId 4 with selectedServiceId 9 whose template is 12 applies 12,
    /// while a selectedServiceId of 4 or null goes straight to the parameterless
    /// FillWithDefaultTemplate call when Section has a template.
    /// </summary>
    private void FillFormDataWithTemplate(int? sectionId, int? selectedServiceId)
    {
        if (sectionId != null && selectedServiceId != null && sectionId != selectedServiceId)
        {
            var selectedSection = tHdSection.GetWithRemoved(selectedServiceId.Value); 
            if (selectedSection.DefaultTicketTemplateId.HasValue)
            {
                FillWithDefaultTemplate(false, selectedSection.DefaultTicketTemplateId);
                return;
            }
            else if (Section.DefaultTicketTemplateId.HasValue)
            {
                FillWithDefaultTemplate(false);
                return;
            }
        }
        else if (Section.DefaultTicketTemplateId.HasValue)
        {
            FillWithDefaultTemplate(false);
        }
    }
}

public partial class AssetBlockModel : BlockModel
{
    public bool HasAnyUncheckedAssets { get; set; }
    public bool HasAnyUncheckedDocuments { get; set; }
    public int NumberOfUncheckedDocuments { get; set; }
}

public class ServiceBreadcrumbNavigation
{
    public IEnumerable<BreadcrumbNavigation> Breadcrumbs { get; set; }
    public int? SectionId { get; set; }
    public bool Chatbot { get; set; }
}

public class BreadcrumbNavigation
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public bool IsFolder { get; set; }
    }
