/*
 * Holds the fields of a user edit form as plain settable properties, with no logic of its own, so
 * nothing here validates or loads them. Contact, organization, locale, account flags and directory
 * origin are kept as separate values. IsFromAd, IsFromAad and the AadAppClientId and
 * AadAppTenantId pair are among them. The nested AppAccountType enum gives AppAccountTypeField its
 * two choices.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;

using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;

using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Interfaces;
using Azure.Core;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.ViewModels.Admin;

public class EditUserViewModel
{
    /// <summary>
    /// There are only two members, and Aad is the zero value. So AppAccountTypeField is Aad
    /// whenever it is never assigned.
    /// </summary>
    public enum AppAccountType
    {
        Aad,
        Other
    }

    /// <summary>
    /// The label comes from the Localization resource entry named Person, looked up by that name.
    /// Renaming the resource entry breaks the label.
    /// </summary>
    [Display(Name = nameof(Localization.Person), ResourceType = typeof(Localization))]
    public string sPerson { get; set; }
    public int iPersonId { get; set; }

    public string sPersonLogin { get; set; }

    public string sPersonMobile { get; set; }
    public string sPersonEmail { get; set; }
    public string Email2 { get; set; }
    public string sPersonPhone { get; set; }
    public string Phone2 { get; set; }

    public string mPersonContact { get; set; }

    /// <summary>
    /// These ints are nullable, so a form can leave the account, manager, delegate or locale empty.
    /// They then stay null rather than 0.
    /// </summary>
    public int? liAccountId { get; set; }
    public string Organization { get; set; }
    public string sPersonDepartment { get; set; }
    public string sPersonWorkPosition { get; set; }
    public string sPersonOffice { get; set; }
    public int? liPersonManagerPersonId { get; set; }
    public int? liPersonDelegatePersonId { get; set; }
    public string sPersonPersonalNumber { get; set; }

    public CustomColumns customCols { get; set; }

    public int? iPersonLocaleId { get; set; }
    public string TimeZone { get; set; }

    public bool bPersonAccountDisabled { get; set; }
    public bool bPersonShared { get; set; }
    public bool bHidden { get; set; }

    public bool IsFromAd { get; set; }
    public bool IsFromAad { get; set; }
    public string AadAppClientId { get; set; }
    public string AadAppTenantId { get; set; }

    public bool App { get; set; }
    public bool AppAccountChoiceDisabled { get; set; }
    public AppAccountType AppAccountTypeField { get; set; }
}
