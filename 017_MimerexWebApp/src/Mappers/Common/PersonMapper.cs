/*
 * Maps person records between the API tPerson, the web app tPerson and several user-facing view
 * models; the ApiPerson and WebAppPerson aliases tell the two same-named classes apart. Mapperly
 * generates most methods. ToRequesterContactsViewModel is written by hand so the company field can
 * fall back to the person's account name. The edit user flow maps EditUserModel to
 * EditUserViewModel for display, then back to a tPerson, either as a new object through ToTPerson
 * or by updating an existing one through MapEditUserViewModelToPerson.
 */
using System;
using System.Linq;
using Riok.Mapperly.Abstractions;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.RequestParticipants;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Mimerex.WebApp.Models.Users;
using ApiPerson = Mimerex.API.Common.Model.Database.tPerson;
using WebAppPerson = Mimerex.WebApp.Models.Database.tPerson;

namespace Mimerex.WebApp.Mappers.Common;

[Mapper]
internal static partial class PersonMapper
{
    public static partial RequestParticipantsCollectionViewModel? ToRequestParticipantsCollectionViewModel(this ApiPerson? source);

    /// <summary>
    /// Each element goes through the generated single-item mapper, so the list keeps the source
    /// order and count.
    /// </summary>
    public static List<RequestParticipantsCollectionViewModel> ToRequestParticipantsCollectionViewModelList(this IEnumerable<ApiPerson> source)
    {
        return source.Select(ToRequestParticipantsCollectionViewModel).ToList();
    }

    public static partial ApiPerson? ToApiPerson(this WebAppPerson? source);

    /// <summary>
    /// Writes into the supplied target instead of creating one, so members this mapping does not
    /// set keep their current values.
    /// </summary>
    public static partial void MapEditUserViewModelToPerson(this EditUserViewModel? source, tPerson? target);

    /// <summary>
    /// A null person gives null. Fields are copied one by one, and the company is resolved through
    /// MapPersonToCompany.
    /// </summary>
    public static RequesterContactsViewModel? ToRequesterContactsViewModel(this WebAppPerson? source)
    {
        if (source is null)
        {
            return null;
        }

        return new RequesterContactsViewModel
        {
            sPerson = source.sPerson,
            sPersonMobile = source.sPersonMobile,
            sPersonEmail = source.sPersonEmail,
            Email2 = source.Email2,
            sPersonPhone = source.sPersonPhone,
            Phone2 = source.Phone2,
            sPersonCompany = MapPersonToCompany(source),
            sPersonDepartment = source.sPersonDepartment,
            sPersonWorkPosition = source.sPersonWorkPosition,
            sPersonOffice = source.sPersonOffice,
            mPersonContact = source.mPersonContact
        };
    }

    /// <summary>
    /// sPersonCompany wins whenever it is not null, even if it is empty. Only when it is null does
    /// the linked Account's sAccount fill in, and with no Account the result is null.
    /// </summary>
    private static string? MapPersonToCompany(WebAppPerson? source)
    {
        return source?.sPersonCompany ?? source?.Account?.sAccount;
    }

    /// <summary>
    /// The self-named entries map each property to the property of the same name. The last entry
    /// derives AppAccountTypeField from AadAppClientId through MapAppAccountType.
    /// </summary>
    [MapProperty(nameof(EditUserViewModel.IsFromAd), nameof(EditUserViewModel.IsFromAd))]
    [MapProperty(nameof(EditUserViewModel.IsFromAad), nameof(EditUserViewModel.IsFromAad))]
    [MapProperty(nameof(EditUserViewModel.AadAppClientId), nameof(EditUserViewModel.AadAppClientId))]
    [MapProperty(nameof(EditUserViewModel.AadAppTenantId), nameof(EditUserViewModel.AadAppTenantId))]
    [MapProperty(nameof(EditUserViewModel.App), nameof(EditUserViewModel.App))]
    [MapProperty(nameof(EditUserModel.AadAppClientId), nameof(EditUserViewModel.AppAccountTypeField), Use = nameof(MapAppAccountType))]
    public static partial EditUserViewModel? ToEditUserViewModel(this EditUserModel? source);

    /// <summary>
    /// Each copied member is listed explicitly, pairing every view model property with the tPerson
    /// property of the same name.
    /// </summary>
    [MapProperty(nameof(EditUserViewModel.sPerson), nameof(tPerson.sPerson))]
    [MapProperty(nameof(EditUserViewModel.iPersonId), nameof(tPerson.iPersonId))]
    [MapProperty(nameof(EditUserViewModel.sPersonLogin), nameof(tPerson.sPersonLogin))]
    [MapProperty(nameof(EditUserViewModel.sPersonMobile), nameof(tPerson.sPersonMobile))]
    [MapProperty(nameof(EditUserViewModel.sPersonEmail), nameof(tPerson.sPersonEmail))]
    [MapProperty(nameof(EditUserViewModel.Email2), nameof(tPerson.Email2))]
    [MapProperty(nameof(EditUserViewModel.sPersonPhone), nameof(tPerson.sPersonPhone))]
    [MapProperty(nameof(EditUserViewModel.Phone2), nameof(tPerson.Phone2))]
    [MapProperty(nameof(EditUserViewModel.mPersonContact), nameof(tPerson.mPersonContact))]
    [MapProperty(nameof(EditUserViewModel.liAccountId), nameof(tPerson.liAccountId))]
    [MapProperty(nameof(EditUserViewModel.sPersonDepartment), nameof(tPerson.sPersonDepartment))]
    [MapProperty(nameof(EditUserViewModel.sPersonWorkPosition), nameof(tPerson.sPersonWorkPosition))]
    [MapProperty(nameof(EditUserViewModel.sPersonOffice), nameof(tPerson.sPersonOffice))]
    [MapProperty(nameof(EditUserViewModel.liPersonManagerPersonId), nameof(tPerson.liPersonManagerPersonId))]
    [MapProperty(nameof(EditUserViewModel.liPersonDelegatePersonId), nameof(tPerson.liPersonDelegatePersonId))]
    [MapProperty(nameof(EditUserViewModel.sPersonPersonalNumber), nameof(tPerson.sPersonPersonalNumber))]
    [MapProperty(nameof(EditUserViewModel.iPersonLocaleId), nameof(tPerson.iPersonLocaleId))]
    [MapProperty(nameof(EditUserViewModel.TimeZone), nameof(tPerson.TimeZone))]
    [MapProperty(nameof(EditUserViewModel.bPersonAccountDisabled), nameof(tPerson.bPersonAccountDisabled))]
    [MapProperty(nameof(EditUserViewModel.bPersonShared), nameof(tPerson.bPersonShared))]
    [MapProperty(nameof(EditUserViewModel.bHidden), nameof(tPerson.bHidden))]
    [MapProperty(nameof(EditUserViewModel.AadAppClientId), nameof(tPerson.AadAppClientId))]
    [MapProperty(nameof(EditUserViewModel.AadAppTenantId), nameof(tPerson.AadAppTenantId))]
    [MapProperty(nameof(EditUserViewModel.App), nameof(tPerson.App))]
    public static partial tPerson? ToTPerson(this EditUserViewModel? source);

    /// <summary>
    /// A null or empty client id means Other; any non-empty id means Aad.
    /// </summary>
    private static EditUserViewModel.AppAccountType MapAppAccountType(string? aadAppClientId)
    {
        return string.IsNullOrEmpty(aadAppClientId)
            ? EditUserViewModel.AppAccountType.Other
            : EditUserViewModel.AppAccountType.Aad;
    }
}
