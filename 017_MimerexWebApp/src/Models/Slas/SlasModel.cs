/*
 * Page models that each wrap one grid: the SLA list, SLA rights for one person or role, and SLA
 * rights for one section. Display names are looked up again on every property read.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Slas
{
	public class SlasModel
	{
		public SlasGrid Grid { get; set; }
		public SlasModel() => Grid = new SlasGrid();
	}

	public class SlasRightsModel
	{
		public SlasRightsGrid grid;
		public int PersonId { get; set; }
		public int RoleId { get; set; }
		/// <summary>
		/// RoleId 0 selects the person lookup; the parameterless constructor leaves both ids at 0,
		/// so Name then looks up person 0.
		/// </summary>
		public string Name { get => RoleId == 0 ? tPerson.Get(PersonId).sPerson : tRole.SuggestOne(RoleId).DisplayLine1; }
		public SlasRightsModel() => grid = new SlasRightsGrid();
		public SlasRightsModel(int id, bool isPerson)
		{
			grid = new SlasRightsGrid(id, isPerson);
			// Exactly one of PersonId and RoleId holds the id, and the other is 0.
			PersonId = isPerson ? id : 0;
			RoleId = !isPerson ? id : 0;
		}
	}

	public class SectionSlasRightsModel
	{
		public SectionSlasRightsGrid grid;
		public int SectionId { get; set; }
		public string SectionName { get => tHdSection.Get(SectionId, true).sHdSection; }
		public SectionSlasRightsModel(int id)
		{
			grid = new SectionSlasRightsGrid(id);
			SectionId = id;
		}
	}
}
