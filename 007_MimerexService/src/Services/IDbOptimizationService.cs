/*
 * Database maintenance: an asynchronous purge of perf data and a synchronous run-all.
 */
namespace Mimerex.Service.Services;

public interface IDbOptimizationService
{
  Task PurgePerfData();

  void RunAll();
}
