/*
 * Carries a company's id and name together with ReplaceWithId, the id of a second company.
 */
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Mappers.AM;
using CompanyService = Mimerex.WebApp.Service.AM.CompanyService;

namespace Mimerex.WebApp.ViewModels.AM;

public class CompanyReplaceViewModel
{
    public int CompanyId{ get; set; }
    public string Name { get; set; }
    public int  ReplaceWithId { get; set; }
}
