/*
 * Declares an empty marker attribute with no data or behaviour of its own.
 */
using System;

namespace Mimerex.WebApp.Infrastructure.Attributes
{
	public class NoTrimAttribute : Attribute
	{

	}
}
