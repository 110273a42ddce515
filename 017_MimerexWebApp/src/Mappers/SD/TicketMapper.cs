/*
 * Mapperly-generated conversions from WebApp ticket models and view models into the API-layer
 * tHdTicket. The alias below makes plain tHdTicket mean the API type, so the WebApp source type
 * must be written fully qualified. ByName means enums are matched by member name, not by numeric
 * value. The ToTHdTicket overloads are picked by the compiler from the source type.
 */
using Riok.Mapperly.Abstractions;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Mappers.SD;

using tHdTicket = Mimerex.API.Common.Model.Database.tHdTicket;

/// <summary>
/// Mapper medzi WebApp modelmi Ticket a API/DB modelmi.
/// </summary>
[Mapper(EnumMappingStrategy = EnumMappingStrategy.ByName)]
internal static partial class TicketMapper
{
    #region tHdTicket (WebApp) -> tHdTicket (API)

    /// <summary>
    /// The source is the WebApp database ticket. Its full namespace is needed because the alias
    /// already points tHdTicket to the API type.
    /// </summary>
    public static partial tHdTicket? ToApiTHdTicket(this Mimerex.WebApp.Models.Database.tHdTicket? source);

    #endregion

    #region RecordTicketViewModel -> tHdTicket (API)

    /// <summary>
    /// The requester's contact data sits in the nested RequesterContacts object. The @ prefix makes
    /// Mapperly read the whole path, so each field is flattened onto a differently named target.
    /// For example, RequesterContacts.sPersonEmail goes to sHdTicketUserEmail.
    /// </summary>
    [MapProperty(nameof(@RecordTicketViewModel.RequesterContacts.mPersonContact), nameof(tHdTicket.mHdTicketUserContact))]
    [MapProperty(nameof(@RecordTicketViewModel.RequesterContacts.sPerson), nameof(tHdTicket.sHdTicketUser))]
    [MapProperty(nameof(@RecordTicketViewModel.RequesterContacts.sPersonCompany), nameof(tHdTicket.sHdTicketUserCompany))]
    [MapProperty(nameof(@RecordTicketViewModel.RequesterContacts.sPersonDepartment), nameof(tHdTicket.sHdTicketUserDepartment))]
    [MapProperty(nameof(@RecordTicketViewModel.RequesterContacts.sPersonEmail), nameof(tHdTicket.sHdTicketUserEmail))]
    [MapProperty(nameof(@RecordTicketViewModel.RequesterContacts.sPersonMobile), nameof(tHdTicket.sHdTicketUserMobile))]
    [MapProperty(nameof(@RecordTicketViewModel.RequesterContacts.sPersonOffice), nameof(tHdTicket.sHdTicketUserOffice))]
    [MapProperty(nameof(@RecordTicketViewModel.RequesterContacts.sPersonPhone), nameof(tHdTicket.sHdTicketUserPhone))]
    [MapProperty(nameof(@RecordTicketViewModel.RequesterContacts.sPersonWorkPosition), nameof(tHdTicket.sHdTicketUserWorkPosition))]
    [MapProperty(nameof(@RecordTicketViewModel.RequesterContacts.Email2), nameof(tHdTicket.UserEmail2))]
    [MapProperty(nameof(@RecordTicketViewModel.RequesterContacts.Phone2), nameof(tHdTicket.UserPhone2))]
    public static partial tHdTicket? ToTHdTicket(this RecordTicketViewModel? source);

    #endregion

    #region NewTicketFromCatalogViewModel -> tHdTicket (API)

    /// <summary>
    /// There is no explicit configuration here, so Mapperly matches properties by name.
    /// </summary>
    public static partial tHdTicket? ToTHdTicket(this NewTicketFromCatalogViewModel? source);

    #endregion

    #region NewTicketViewModel -> tHdTicket (API)

    public static partial tHdTicket? ToTHdTicket(this NewTicketViewModel? source);

    #endregion
}
