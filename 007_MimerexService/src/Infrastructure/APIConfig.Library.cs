using System;
using Mimerex.API.Setting;

namespace Mimerex.Service.Infrastructure
{
	public static partial class APIConfig
	{
		static partial void InitLibrary(IServiceProvider services)
		{
			LibraryLifecycle.ServiceProvider = services;
			LibraryLifecycle.Init();
		}
	}
}
