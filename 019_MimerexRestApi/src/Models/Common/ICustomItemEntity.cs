/*
 * Marks models that carry custom items in a CustomItemWrapper.
 */
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Models.Common
{
    public interface ICustomItemEntity
    {
        CustomItemWrapper CustomItems { get; set; }
    }
}
