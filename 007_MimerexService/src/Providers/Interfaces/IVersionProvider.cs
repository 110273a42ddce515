/*
 * Supplies the executing assembly's version as a string.
 */
namespace Mimerex.Service.Providers.Interfaces
{
  public interface IVersionProvider
  {
    string GetExecutingAssemblyVersion();
  }
}
