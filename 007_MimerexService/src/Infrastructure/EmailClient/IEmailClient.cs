/*
 * Disposable contract shared by the mail clients, requiring just Disconnect.
 */
using System;

namespace Mimerex.Service.Infrastructure.EmailClient;
public interface IEmailClient : IDisposable
{
  void Disconnect();
}
