/*
 * Implements ICommandGroupService and keeps a supplied ICommandService for use by this partial
 * class.
 */
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Service.Common.Commands
{
	public partial class CommandGroupService : ICommandGroupService
	{
		/// <summary>
		/// Readonly, so it can be assigned only in a constructor.
		/// </summary>
		private readonly ICommandService _commandService;

		public CommandGroupService(ICommandService commandService)
		{
			_commandService = commandService;
		}
	}
}
