using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.CMDB.Interfaces;
using Mimerex.WebApp.Mappers.AM;
using CompanyService = Mimerex.WebApp.Service.AM.CompanyService;
using Mimerex.WebApp.Service.CMDB;

namespace Mimerex.WebApp.ViewModels.AM;

/// <summary>
/// Names the company to be replaced and the company that replaces it.
/// </summary>
public class CompanyReplaceViewModel
{
    public int CompanyId{ get; set; }
    public string Name { get; set; }
    public int  ReplaceWithId { get; set; }
}
