/*
 * Clock values behind an interface: local now, today, UTC now and minimum.
 */
using System;

namespace Mimerex.Service.Providers.Interfaces
{
  public interface IDateTimeProvider
  {
    DateTime Now { get; }
    DateTime Today { get; }
    DateTime UtcNow { get; }
    DateTime MinValue { get; }
  }
}
