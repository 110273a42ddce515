/*
 * Backs the company edit form. Get loads a company by id through CompanyService and CompanyMapper,
 * or returns a blank model for id 0. CreateOrUpdate maps the model back and saves it, then writes
 * the returned id into Id, which is what AddDeleteCommand checks. ValidateAllStringLength is
 * called separately with the MVC model state; it only records errors and does not stop a save on
 * its own.
 */
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Mappers.AM;
using CompanyService = Mimerex.WebApp.Service.AM.CompanyService;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Mimerex.WebApp.ViewModels.AM;

public class CompanyEditViewModel
{
    /// <summary>
    /// True only for a stored company (Id not 0) that is not certified; a new or certified company
    /// gets no delete command.
    /// </summary>
    public bool AddDeleteCommand
    {
        get { return !IsCertified && Id != 0; }
    }

    public int Id { get; set; }

    public int? intCompanyUID { get; set; }
    public bool IsCertified { get; set; }
    public bool bolValid { get; set; }

    public string txtCertifiedBy { get; set; }
    public string txtName { get; set; }
    public string txtDescription { get; set; }
    public string txtWeb { get; set; }
    public string txtPhone { get; set; }


    /// <summary>
    /// Created eagerly so IsAddressSet can read Address without a null check, unless a caller
    /// assigns null.
    /// </summary>
    public CompanyAddressViewModel Address { get; set; } = new CompanyAddressViewModel();

    public CompanyEditViewModel()
    {
        Id = 0;
        IsCertified = false;
    }

    /// <summary>
    /// Counts the address as set only when both Address1 and City are non-empty; Address2, State
    /// and ZIP do not matter.
    /// </summary>
    public bool IsAddressSet()
    {
        return (!string.IsNullOrEmpty(Address.Address1) && !string.IsNullOrEmpty(Address.City));
    }


    /// <summary>
    /// bolValid is forced to true on the mapped record whatever this model's own bolValid holds.
    /// The id returned by the service replaces Id, so an insert turns Id from 0 into the new
    /// company's id.
    /// </summary>
    public void CreateOrUpdate()
    {
        ICompanyService service = new CompanyService();
        var dataModelTblCompany = CompanyMapper.ToTblCompany(this);
        dataModelTblCompany.bolValid = true;

        Id = service.CreateOrUpdate(dataModelTblCompany);
    }

    /// <summary>
    /// Id 0 short-circuits to a blank model without touching the service.
    /// </summary>
    public static CompanyEditViewModel Get(int id = 0)
    {

        if (id == 0)
        {
            return new CompanyEditViewModel();
        }

        ICompanyService service = new CompanyService();

        var model = CompanyMapper.ToCompanyEditViewModel(service.GetById(id));

        return model;
    }

    /// <summary>
    /// Each of name, description, web and phone that is longer than 255 characters adds a localized
    /// error under that property's name, and null or empty values are skipped. For example, a
    /// 256-character txtWeb produces one error keyed txtWeb, while a 255-character one passes.
    /// </summary>
    public void ValidateAllStringLength(ModelStateDictionary modelState)
    {
        int maxColumnLen = 255;

        if (!string.IsNullOrEmpty(txtName) && txtName.Length > maxColumnLen)
            modelState.AddModelError(nameof(txtName), string.Format(Localization.StringMaxLength, Localization.Name, maxColumnLen));

        if (!string.IsNullOrEmpty(txtDescription) && txtDescription.Length > maxColumnLen)
            modelState.AddModelError(nameof(txtDescription), string.Format(Localization.StringMaxLength, Localization.Description, maxColumnLen));

        if (!string.IsNullOrEmpty(txtWeb) && txtWeb.Length > maxColumnLen)
            modelState.AddModelError(nameof(txtWeb), string.Format(Localization.StringMaxLength, Localization.Web, maxColumnLen));

        if (!string.IsNullOrEmpty(txtPhone) && txtPhone.Length > maxColumnLen)
            modelState.AddModelError(nameof(txtPhone), string.Format(Localization.StringMaxLength, Localization.Phone, maxColumnLen));
    }
}
