/*
 * Synchronous facade over IWorkLoadService: Add, Update and Delete each pass one tWorkLoad model
 * or id through ActionInvoker, which supplies the service, and return nothing.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;

public static class WorkLoad
{
	public static void Add(tWorkLoad model)
		=> ActionInvoker<IWorkLoadService>.InvokeAction(Service => Service.Add(model));

	public static void Update(tWorkLoad model)
		=> ActionInvoker<IWorkLoadService>.InvokeAction(Service => Service.Update(model));

	public static void Delete(int id)
		=> ActionInvoker<IWorkLoadService>.InvokeAction(Service => Service.Delete(id));
}
