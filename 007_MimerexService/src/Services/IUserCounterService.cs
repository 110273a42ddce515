/*
 * Declares one synchronous, parameterless RunAll method that returns no value.
 */
namespace Mimerex.Service.Services
{
    public interface IUserCounterService
    {
        void RunAll();
    }
}
