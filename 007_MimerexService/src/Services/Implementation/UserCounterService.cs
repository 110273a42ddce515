/*
 * Recounts the solvers and requesters of sections through a single synchronous Section call.
 */
using Mimerex.API.SD;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    public class UserCounterService : ServiceBase, IUserCounterService
    {
        public UserCounterService(ILogger<UserCounterService> logger) : base(logger) { }

        public void RunAll()
        {
            Section.RecountSolversAndRequesters();
        }
    }
}
