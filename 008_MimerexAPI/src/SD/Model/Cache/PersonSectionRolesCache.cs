/*
 * Caches, for one person, whether they hold a given section role, either in one specific section
 * or in any section. Both questions share a LazyLoadMap keyed by (section id, role) whose loader
 * is HaveSectionRole_DBFetch, so GetOrCreateValue asks the database only for keys it has to
 * create. Each fetch creates a person-rights repository from the dependency factory and releases
 * it in a finally block, so the repository is handed back even when the query throws.
 */
using Mimerex.API.Common.Model.Cache;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository;
using Mimerex.API.Utils;
using System;
using System.Collections.Concurrent;

namespace Mimerex.API.SD.Model.Cache
{
	internal class PersonSectionRolesCache
	{
		private readonly LazyLoadMap<Tuple<int, SectionRoles>, bool> CacheMap;
		private readonly int PersonId;

		private readonly ICacheDependencyFactory cacheDependencyFactory;

		/// <summary>
		/// Section id that stands for "any section" in map keys; it cannot clash with a real
		/// section because IsSectionRoleMember rejects ids of zero or below.
		/// </summary>
		private const int ALL_SECTIONS = -1;

		public PersonSectionRolesCache(int personId, ICacheDependencyFactory cacheDependencyFactory)
		{
			PersonId = personId;
			this.cacheDependencyFactory = cacheDependencyFactory;
			CacheMap = new LazyLoadMap<Tuple<int, SectionRoles>, bool>(HaveSectionRole_DBFetch);
		}

		/// <summary>
		/// For person 42 this gives the key PersonSectionRolesCache:42.
		/// </summary>
		public static string MakeCacheId(int personId)
		{
			return nameof(PersonSectionRolesCache) + ":" + personId;
		}

		private bool HaveSectionRole_DBFetch(Tuple<int, SectionRoles> indexer)
		{
			var personRightsRepository = cacheDependencyFactory.CreatePersonRightsRepository();
			try
			{
				if (indexer.Item1 == ALL_SECTIONS)
				{
					return HaveAnySectionRole_DBFetch(personRightsRepository, indexer.Item2);
				}
				else
				{
					return HaveSpecificSectionRole_DBFetch(personRightsRepository, indexer.Item1, indexer.Item2);
				}
			}
			finally
			{
				cacheDependencyFactory.ReleasePersonRightsRepository(personRightsRepository);
			}
		}

		private bool HaveAnySectionRole_DBFetch(IPersonRightsRepository personRightsRepository, SectionRoles role)
		{
			return personRightsRepository.HaveAnySectionRoleDBFetch(PersonId, role);
		}

		private bool HaveSpecificSectionRole_DBFetch(IPersonRightsRepository personRightsRepository, int sectionId, SectionRoles role)
		{
			return personRightsRepository.HaveSpecificSectionRoleDBFetch(PersonId, sectionId, role);
		}
		
		public bool IsAnySectionRoleMember(SectionRoles role)
		{
			return CacheMap.GetOrCreateValue(new Tuple<int, SectionRoles>(ALL_SECTIONS, role));
		}

		public bool IsSectionRoleMember(int sectionId, SectionRoles role)
		{
			if (sectionId <= 0)
			{
				throw new ArgumentException("Invalid sectionId");
			}
			return CacheMap.GetOrCreateValue(new Tuple<int, SectionRoles>(sectionId, role));
		}
	}
}
