/*
 * Prepares the data for changing the type of one or more objects. The id-taking constructor keeps
 * the ids both as a sequence and as a JSON string. For exactly one id, it also loads that object
 * and takes its current class id. An empty sequence leaves every property unset, and TypeId stays
 * null.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Objects
{
    public class ChangeObjectTypeModel
    {
        public IEnumerable<int> Ids { get; set; }
        public string IdsJson { get; set; }
        public int? TypeId { get; set; }
        public bool SkipCheck { get; set; }
        public bool CreateNewObjectType { get; set; }
        public ObjectTypeModel ObjectType { get; set; } = new ObjectTypeModel();

        private readonly IObjectService nodeService = new ObjectService();

        public ChangeObjectTypeModel()
        {
        }

        public ChangeObjectTypeModel(IEnumerable<int> nodeIds)
        {
            if (nodeIds.Any())
            {
                this.Ids = nodeIds;
                this.IdsJson = JsonConvert.SerializeObject(nodeIds);

                // With two or more ids, TypeId stays 0. Only a single id is looked up to replace
                // it with the object's lintClassId.
                TypeId = 0;

                if (Ids.Count() == 1)
                {
                    var node = nodeService.GetByIdOrNotExists(Ids.FirstOrDefault());
                    TypeId = node.lintClassId;
                }
            }
        }
    }
}
