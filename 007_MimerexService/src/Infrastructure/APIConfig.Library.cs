/*
 * Completes APIConfig's partial hooks: starts LibraryLifecycle on the host's services and caches
 * the system person id per connection string.
 */
using System;
using System.Collections.Concurrent;
using Mimerex.API.Common;
using Mimerex.API.Setting;

namespace Mimerex.Service.Infrastructure
{
	// The parts of the set-up that rest on 008's LibraryLifecycle and Person.
	public static partial class APIConfig
	{
		private static readonly ConcurrentDictionary<string, int> systemPersonIds = new();

		static partial void InitLibrary(IServiceProvider services)
		{
			LibraryLifecycle.ServiceProvider = services;
			LibraryLifecycle.Init();
		}

		static partial void GetSystemPersonId(ref int personId)
		{
			// Each database is asked once; a null connection string is cached under the empty key.
			personId = systemPersonIds.GetOrAdd(DatabaseConfig.GetConnectionString() ?? string.Empty, _ => Person.GetSystem().iPersonId);
		}
	}
}
