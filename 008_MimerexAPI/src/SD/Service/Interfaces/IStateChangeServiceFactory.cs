/*
 * Supplies IStateChangeService instances through a single Create method.
 */
namespace Mimerex.API.SD.Service.Interfaces;

interface IStateChangeServiceFactory
{
    IStateChangeService Create();
}
