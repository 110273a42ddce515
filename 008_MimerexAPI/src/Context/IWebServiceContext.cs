/*
 * Declares a context that takes ICustomAppsClientService callbacks. It offers an action-based
 * prepare method, DirectCall overloads for actions or typed functions, an event sink, and a
 * save-point name lookup.
 */
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Context;

internal interface IWebServiceContext
{
	void PrepareNotification(Action<ICustomAppsClientService> notification);

	IWebServiceEvent Events { get; }

	ReturnType DirectCall<ReturnType>(Func<ICustomAppsClientService, ReturnType> notification);

	void DirectCall(Action<ICustomAppsClientService> action);

	string GetClosestSavePointName();
}
