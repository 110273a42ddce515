/*
 * Maps companies between the tblCompany database record and the company edit view model. On the
 * way in, the view model's nested Address is flattened into the record's address columns; on the
 * way out it is rebuilt from them. Callers use ToTblCompany instead of the private generated
 * method, so every record made this way also gets a fresh timestamp.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.ViewModels.AM;
using System;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.AM;

[Mapper]
internal static partial class CompanyMapper
{
    /// <summary>
    /// Id goes to intCompanyId, and each Address field goes to its matching txt column; other
    /// members are matched by name.
    /// </summary>
    [MapProperty(nameof(CompanyEditViewModel.Id), nameof(tblCompany.intCompanyId))]
    [MapProperty(new[] { nameof(CompanyEditViewModel.Address), nameof(CompanyAddressViewModel.Address1) }, nameof(tblCompany.txtAddress1))]
    [MapProperty(new[] { nameof(CompanyEditViewModel.Address), nameof(CompanyAddressViewModel.Address2) }, nameof(tblCompany.txtAddress2))]
    [MapProperty(new[] { nameof(CompanyEditViewModel.Address), nameof(CompanyAddressViewModel.City) }, nameof(tblCompany.txtCity))]
    [MapProperty(new[] { nameof(CompanyEditViewModel.Address), nameof(CompanyAddressViewModel.ZIP) }, nameof(tblCompany.txtZIP))]
    [MapProperty(new[] { nameof(CompanyEditViewModel.Address), nameof(CompanyAddressViewModel.State) }, nameof(tblCompany.txtState))]
    private static partial tblCompany? MapToTblCompany(this CompanyEditViewModel? source);

    /// <summary>
    /// A null source gives null and nothing is stamped. Otherwise dteTimeStamp is set to local
    /// DateTime.Now, replacing whatever the mapping produced.
    /// </summary>
    public static tblCompany? ToTblCompany(this CompanyEditViewModel? source)
    {
        var model = source.MapToTblCompany();
        if (model != null)
        {
            model.dteTimeStamp = DateTime.Now;
        }
        return model;
    }

    /// <summary>
    /// txtCertifiedBy feeds two targets: it is copied as text to txtCertifiedBy and also turned
    /// into the IsCertified flag. The Address targets make the generated code build the nested
    /// address object from the five columns.
    /// </summary>
    [MapProperty(nameof(tblCompany.intCompanyId), nameof(CompanyEditViewModel.Id))]
    [MapProperty(nameof(tblCompany.intCompanyUID), nameof(CompanyEditViewModel.intCompanyUID))]
    [MapProperty(nameof(tblCompany.txtCertifiedBy), nameof(CompanyEditViewModel.IsCertified), Use = nameof(IsCertifiedFromCertifiedBy))]
    [MapProperty(nameof(tblCompany.bolValid), nameof(CompanyEditViewModel.bolValid))]
    [MapProperty(nameof(tblCompany.txtCertifiedBy), nameof(CompanyEditViewModel.txtCertifiedBy))]
    [MapProperty(nameof(tblCompany.txtName), nameof(CompanyEditViewModel.txtName))]
    [MapProperty(nameof(tblCompany.txtDescription), nameof(CompanyEditViewModel.txtDescription))]
    [MapProperty(nameof(tblCompany.txtWeb), nameof(CompanyEditViewModel.txtWeb))]
    [MapProperty(nameof(tblCompany.txtPhone), nameof(CompanyEditViewModel.txtPhone))]
    [MapProperty(nameof(tblCompany.txtAddress1), new[] { nameof(CompanyEditViewModel.Address), nameof(CompanyAddressViewModel.Address1) })]
    [MapProperty(nameof(tblCompany.txtAddress2), new[] { nameof(CompanyEditViewModel.Address), nameof(CompanyAddressViewModel.Address2) })]
    [MapProperty(nameof(tblCompany.txtCity), new[] { nameof(CompanyEditViewModel.Address), nameof(CompanyAddressViewModel.City) })]
    [MapProperty(nameof(tblCompany.txtZIP), new[] { nameof(CompanyEditViewModel.Address), nameof(CompanyAddressViewModel.ZIP) })]
    [MapProperty(nameof(tblCompany.txtState), new[] { nameof(CompanyEditViewModel.Address), nameof(CompanyAddressViewModel.State) })]
    public static partial CompanyEditViewModel? ToCompanyEditViewModel(this tblCompany? source);

    /// <summary>
    /// Null and empty both count as not certified; any other text, even a single space, counts as
    /// certified.
    /// </summary>
    private static bool IsCertifiedFromCertifiedBy(string? certifiedBy)
    {
        return !string.IsNullOrEmpty(certifiedBy);
    }
}
