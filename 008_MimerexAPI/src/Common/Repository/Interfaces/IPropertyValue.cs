/*
 * Wraps one typed setting whose Value can be both read and assigned.
 */
namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface IPropertyValue<T>
    {
        T Value { get; set; }
    }
}
