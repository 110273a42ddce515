/*
 * Caches, for one person, whether they hold a section role with respect to a given ticket, keyed
 * by (ticket id, role) in a LazyLoadMap whose loader queries the database. Each load borrows a
 * person-rights repository from the dependency factory and releases it in a finally block.
 */
using Mimerex.API.Common.Model.Cache;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository;
using Mimerex.API.Utils;
using System;

namespace Mimerex.API.SD.Model.Cache
{
	internal class PersonSectionRolesForTicketsCache
	{
		private LazyLoadMap<Tuple<int, SectionRoles>, bool> CacheMap;
		private int PersonId;
		private readonly ICacheDependencyFactory cacheDependencyFactory;

		public PersonSectionRolesForTicketsCache(int personId, ICacheDependencyFactory cacheDependencyFactory)
		{
			PersonId = personId;
			this.cacheDependencyFactory = cacheDependencyFactory;
			CacheMap = new LazyLoadMap<Tuple<int, SectionRoles>, bool>(HaveSectionRoleForTicket_DBFetch);
		}

		public static string MakeCacheId(int personId)
		{
			return nameof(PersonSectionRolesForTicketsCache) + ":" + personId;
		}

		/// <summary>
		/// Unpacks the map key into ticket id and role for the overload below.
		/// </summary>
		private bool HaveSectionRoleForTicket_DBFetch(Tuple<int, SectionRoles> indexer)
		{
			return HaveSectionRoleForTicket_DBFetch(indexer.Item1, indexer.Item2);
		}

		private bool HaveSectionRoleForTicket_DBFetch(int ticketId, SectionRoles role)
		{
			var ticketRepository = cacheDependencyFactory.CreatePersonRightsRepository();
			try
			{
				return ticketRepository.HaveSectionRoleForTicketDBFetch(PersonId, ticketId, role);
			}
			finally
			{
				cacheDependencyFactory.ReleasePersonRightsRepository(ticketRepository);
			}
		}

		public bool IsSectionRoleMemberForTicket(int ticketId, SectionRoles role)
		{
			// Ticket ids of zero or below are rejected before any lookup, so such keys never reach
			// the map or the database.
			if (ticketId <= 0)
			{
				throw new ArgumentException("Invalid ticketId");
			}
			return CacheMap.GetOrCreateValue(new Tuple<int, SectionRoles>(ticketId, role));
		}
	}
}
