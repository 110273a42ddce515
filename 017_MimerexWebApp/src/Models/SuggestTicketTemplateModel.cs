/*
 * Pairs a ticket template's id with its name, both set by the constructor.
 */
namespace Mimerex.WebApp.Models
{
  public class SuggestTicketTemplateModel
	{
    public int Id { get; set; }

    public string Name { get; set; }

    public SuggestTicketTemplateModel(int id, string name)
    {
      Id = id;
      Name = name;
    }
  }
}
