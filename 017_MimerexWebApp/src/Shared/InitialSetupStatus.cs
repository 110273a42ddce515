/*
 * Lists four setup statuses numbered 1 to 4; zero names none.
 */
namespace Mimerex.WebApp.Shared;

public enum InitialSetupStatus : int
{
    Todo = 1,
    Skipped = 2,
    Completed = 3,
    Unavailable = 4,
}
