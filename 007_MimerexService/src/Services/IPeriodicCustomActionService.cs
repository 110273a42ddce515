/*
 * Declares one parameterless method that returns nothing, so callers pass no input and get no
 * result.
 */
namespace Mimerex.Service.Services
{
    public interface IPeriodicCustomActionService
    {
        void RunPeriodicCustomActions();
    }
}
