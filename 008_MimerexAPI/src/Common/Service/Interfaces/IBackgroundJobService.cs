/*
 * Exposes the Hangfire job client and queues a Task-returning method call on T as a job.
 */
namespace Mimerex.API.Common.Service.Interfaces;

public interface IBackgroundJobService
{
    public Hangfire.IBackgroundJobClient BackgroundJobClient { get; }
    void EnqueueAfterCommit<T>(System.Linq.Expressions.Expression<Func<T, System.Threading.Tasks.Task>> methodCall);
}
