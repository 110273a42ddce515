/*
 * Holds a company's postal address as five string parts; CompanyEditViewModel.IsAddressSet treats
 * Address1 and City as the ones that must be filled.
 */
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Mappers.AM;
using System;

namespace Mimerex.WebApp.ViewModels.AM;

public class CompanyAddressViewModel
{
    public String Address1 { get; set; }
    public String Address2 { get; set; }
    public String City { get; set; }
    public String State { get; set; }
    public String ZIP { get; set; }
}
