/*
 * Lets an action be selected only when the request carries a non-null value for the named
 * parameter, as read through HttpContext.GetParam.
 */
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using System;

namespace Mimerex.WebApp.Infrastructure.Attributes
{
	[AttributeUsage(AttributeTargets.Method)]
	public class RequireAttribute : Attribute, IActionConstraint
	{
		public RequireAttribute(string attribute)
		{
			Attribute = attribute;
		}

		public string Attribute { get; private set; }

		public bool Accept(ActionConstraintContext context)
		{
			return context.RouteContext.HttpContext.GetParam(Attribute) != null;
		}

		/// <summary>
		/// Order 0 puts this constraint in the same stage as other default-order constraints.
		/// </summary>
		public int Order => 0;
	}
}
