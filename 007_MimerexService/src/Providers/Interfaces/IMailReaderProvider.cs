/*
 * Returns the mail reader service for the given tHdSection record.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Services.Interfaces;

namespace Mimerex.Service.Providers.Interfaces
{
  public interface IMailReaderProvider
  {
    IMailReaderService GetMailReaderForSection(tHdSection section);
  }
}
