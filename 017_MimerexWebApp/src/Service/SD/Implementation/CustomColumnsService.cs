/*
 * Passes requests for ticket custom columns straight to a repository it creates itself, with an
 * optional set of ids to exclude.
 */
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Implementation;
using System.Collections.Generic;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Service.SD.Implementation;

public class CustomColumnsService : ICustomColumnsService
{
  /// <summary>
  /// Public and assignable, so a caller can replace the repository created here.
  /// </summary>
  public ICustomColumnsRepository customColumnsRepository = new CustomColumnsRepository();

  public IEnumerable<tColumn> GetAllTicketCustomColumns(IEnumerable<int> excludeIds = null)
  {
    return customColumnsRepository.GetAllTicketCustomColumns(excludeIds);
  }
}
