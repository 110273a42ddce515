/*
 * Declares a factory whose Create method returns an IPersonService.
 */
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Context;

internal interface IPersonServiceFactory
{
	IPersonService Create();
}
