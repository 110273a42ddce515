/*
 * Contract for obtaining the ICompiler used by the service.
 */
using Mimerex.Apps;

namespace Mimerex.Service.Infrastructure.Providers.Interfaces
{
  public interface ICompilerProvider
  {
    ICompiler GetCompiler();
  }
}
