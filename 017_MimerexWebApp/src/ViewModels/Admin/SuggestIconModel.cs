/*
 * Holds an icon id and name for suggestion lists. The two-argument constructor also stamps Cache
 * with the ObjectIcons cache value, while the parameterless one leaves it 0.
 */
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.ViewModels.Admin
{
    public class SuggestIconModel
    {
        public int IconId { get; private set; }
        public string Name { get; private set; }
        public int Cache { get; set; }

        public SuggestIconModel() { }

        public SuggestIconModel(int id, string name)
        {
            IconId = id;
            Name = name;
            Cache = CacheParams.ObjectIcons.Value;
        }
    }
}
