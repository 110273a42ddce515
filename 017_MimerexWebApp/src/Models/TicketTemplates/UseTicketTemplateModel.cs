/*
 * Holds the settings for applying a ticket template for a person, with a template grid that the
 * parameterized constructor builds and configures.
 */
namespace Mimerex.WebApp.Models.TicketTemplates
{
	public class UseTicketTemplateModel
	{
		public int PersonId { get; set; }
		public TicketTemplatesListGrid Grid;
		public bool ShowWarningBeforeOk { get; set; }
		public int LinkedTicketId { get; set; }
		public int RelCompositeId { get; set; }
		public int? SectionId { get; set; }
		/// <summary>
		/// Leaves Grid null; only the other constructor creates it.
		/// </summary>
		public UseTicketTemplateModel()
		{

		}

		public UseTicketTemplateModel(int personId,int? sectionId, bool selectAllTemplates=false)
		{

			Grid = new TicketTemplatesListGrid();
			Grid.SelectAllTemplates = selectAllTemplates;
			// The person and section values are written after LoadState, so the constructor
			// arguments are the last values given to those grid properties.
			Grid.LoadState();
			Grid.PersonId = personId;
			Grid.SectionId = sectionId;
		}

	}
}
