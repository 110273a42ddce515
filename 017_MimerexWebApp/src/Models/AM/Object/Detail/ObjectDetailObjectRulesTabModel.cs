/*
 * Model for an object's rules tab. The Grid property, typed as ObjectRulesGrid, is given an
 * ObjectRulesTemplateGrid built for the object.
 */
using Mimerex.WebApp.Models.Admin.ObjectRules;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
	public class ObjectDetailObjectRulesTabModel : ObjectDetailBaseTabModel
	{
		public const string TabName = "objectRules";
		public ObjectRulesGrid Grid { get; set; }

		public ObjectDetailObjectRulesTabModel(int objectId) : base(objectId)
		{
			Path = "~/Views/AM/Object/Detail/_ObjectRules.cshtml";
			Grid = new ObjectRulesTemplateGrid(objectId);
		}
	}
}
