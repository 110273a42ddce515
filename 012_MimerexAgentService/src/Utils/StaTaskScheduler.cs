/*
 * Runs queued tasks one at a time, in queue order, on a single dedicated STA background thread.
 * Inline execution is refused so every task runs on that thread. Dispose stops accepting tasks and
 * lets the thread exit once the queue drains.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Mimerex.AgentService.Utils;
public sealed class StaTaskScheduler : TaskScheduler, IDisposable
{
    private readonly Thread _thread;
    private readonly BlockingCollection<Task> _tasks = [];

    public StaTaskScheduler()
    {
        _thread = new Thread(Run) { IsBackground = true };
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
    }

    private void Run()
    {
        foreach (var task in _tasks.GetConsumingEnumerable())
        {
            _ = TryExecuteTask(task);
        }
    }

    protected override IEnumerable<Task>? GetScheduledTasks() => _tasks.ToArray();

    protected override void QueueTask(Task task) => _tasks.Add(task);

    protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;

    public void Dispose()
    {
        _tasks.CompleteAdding();
    }
}
