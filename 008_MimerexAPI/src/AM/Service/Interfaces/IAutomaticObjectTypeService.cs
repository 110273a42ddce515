/*
 * Internal single-method contract that maps a hostname, a model and a chassis type id to an int
 * device type id.
 */
namespace Mimerex.API.AM.Service.Interfaces
{
    internal interface IAutomaticObjectTypeService
    {
        int GetAutomaticDeviceTypeId(string hostname, string model, int chassisTypesId);
    }
}
