/*
 * Selects an action only when the request's "Mode" parameter matches the configured mode, ignoring
 * case; a missing parameter matches only a null mode.
 */
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using System;

namespace Mimerex.WebApp.Infrastructure.Attributes
{
	[AttributeUsage(AttributeTargets.Method)]
	public class RequireModeAttribute : Attribute, IActionConstraint
	{
		public RequireModeAttribute(string mode)
		{
			Mode = mode;
		}

		public string Mode { get; }
		/// <summary>
		/// Order 0 places this constraint in the default constraint stage.
		/// </summary>
		public int Order { get => 0; }

		public bool Accept(ActionConstraintContext context)
		{
			return string.Equals(context.RouteContext.HttpContext.GetParam("Mode"), Mode, StringComparison.OrdinalIgnoreCase);
		}
	}
}
