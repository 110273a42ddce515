/*
 * Log changes tied to a kind id: reference removal and setting a removed date.
 */
namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface ILogRepository
    {
        void RemoveReferenceForKind(int kindId);
        void SetRemovedDateForKind(int kindId);
    }
}
