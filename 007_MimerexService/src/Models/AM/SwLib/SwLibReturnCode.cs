/*
 * Integer return codes, all negative, running from -1 for RequestCanceled to -6.
 */
using System.Linq.Expressions;

namespace Mimerex.Service.Models.AM.SwLib
{
  public enum SwLibReturnCode : int
  {
    RequestCanceled = -1,
    ServiceError = -2,
    Accepted = -3,
    Overloaded = -4,
    ServiceOk = -5,
    ConfigurationError = -6
  }
}
