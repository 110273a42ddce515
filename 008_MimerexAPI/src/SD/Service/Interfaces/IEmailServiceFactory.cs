/*
 * Declares a factory whose Create returns an IEmailService.
 */
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.SD.Service.Interfaces;

internal interface IEmailServiceFactory
{
    IEmailService Create();
}
