/*
 * Declares marker attributes for display metadata, one for classes and three for properties. Each
 * may be applied several times to the same target and is not inherited by subclasses. Two of them
 * carry a property name, given by an initializer or by the constructor.
 */
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models.Metadata
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
	internal sealed class TicketConditionalDisplayAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
	public sealed class DisplayAlwaysAttribute : Attribute
	{
		/// <summary>
		/// Stays null unless the attribute usage sets it by name.
		/// </summary>
		public string PropertyName { get; set; } = null;
	}

	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
	internal sealed class DisplayFieldsPropertyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
	internal sealed class DisplayConditionAsAttribute : Attribute
	{
		public string PropertyName { get; set; }
		public DisplayConditionAsAttribute(string controlProperty)
		{
			PropertyName = controlProperty;
		}
	}
}
