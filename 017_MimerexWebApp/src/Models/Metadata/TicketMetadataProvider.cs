/*
 * Decides whether ticket-related properties are shown, based on ticket data and the current
 * person's roles. During metadata creation, properties of types marked
 * TicketConditionalDisplayAttribute get two AdditionalValues entries. One is the name of the
 * property that controls their visibility, taken from a DisplayConditionAs attribute or the
 * property itself. The other is the name of the container property that holds a display-fields
 * list. At render time ShouldDisplay reads those entries and loads the ticket or tickets named by
 * the container's key. It then combines ticket roles, ticket-type columns and the display-fields
 * list to answer per property. ShouldDisplay depends on CreateDisplayMetadata having stored the
 * control-property entry.
 */
using System;

using System.Linq;
using System.Collections.Generic;
using System.Reflection;

using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.Metadata;

public class TicketMetadataProvider : IDisplayMetadataProvider, IMetadataDetailsProvider
{
	/// <summary>
	/// Dictionary keys shared between CreateDisplayMetadata, which writes them, and ShouldDisplay,
	/// which reads them.
	/// </summary>
	public class AdditionalValues
	{
		public const string ControlProperty = "controlProperty";
		public const string DisplayFieldsProperty = "displayFields";
	}

	/// <summary>
	/// Only properties whose container type carries TicketConditionalDisplayAttribute get entries;
	/// others keep default metadata and ShouldDisplay returns true for them.
	/// </summary>
	public void CreateDisplayMetadata(DisplayMetadataProviderContext context)
    {
        Type containerType = context.Key.ContainerType;
        string propertyName = context.Key.Name;
        if (containerType != null && Attribute.IsDefined(containerType, typeof(TicketConditionalDisplayAttribute)))
        {
            // Stored even when null, which happens when the property cannot be found or reflection
            // fails.
            context.DisplayMetadata.AdditionalValues.Add(AdditionalValues.ControlProperty,
                                                         GetControlProperty(propertyName, containerType));
            var displayFields = GetShowFields(containerType);
            if (displayFields != null)
            {
                context.DisplayMetadata.AdditionalValues.Add(AdditionalValues.DisplayFieldsProperty, displayFields);
            }
        }
    }

    /// <summary>
    /// Returns the name of a property marked DisplayFieldsPropertyAttribute, or null when the type
    /// has none, in which case no display-fields entry is added.
    /// </summary>
    private static string GetShowFields(Type containerType)
    {
        PropertyInfo displayFieldsProperty = GetPropertyWithAttribute(containerType, typeof(DisplayFieldsPropertyAttribute));
        return displayFieldsProperty == null ? null : displayFieldsProperty.Name;
    }

    /// <summary>
    /// The attribute match is on the exact type, so a subclass of DisplayConditionAsAttribute is
    /// not recognised. A null or empty attribute list yields the property's own name.
    /// </summary>
    public static string GetControlProperty(string propertyName, IEnumerable<Attribute> attributes)
    {
        string controlProperty = propertyName;
        var conditionalDisplayAttribute =  attributes?.FirstOrDefault(a => a.GetType() == typeof(DisplayConditionAsAttribute));
        if (conditionalDisplayAttribute != null)
        {
            controlProperty = ((DisplayConditionAsAttribute)conditionalDisplayAttribute).PropertyName;
        }
        return controlProperty;
    }

	/// <summary>
	/// Returns null when the container has no public property of that name or when any reflection
	/// step throws.
	/// </summary>
	public static string GetControlProperty(string propertyName, Type containerType)
	{
		try {
			PropertyInfo propertyInfo = containerType.GetProperty(propertyName);
			if (propertyInfo == null) {
				return null;
			}
			// GetCustomAttributes returns objects, so they are filtered and cast to Attribute
			// before the name lookup.
			var attributes = propertyInfo
				.GetCustomAttributes(true)
				 .Where(a => a is Attribute)
				 .Select(a => (Attribute)a);
			
			return GetControlProperty(propertyName, attributes);
		} catch (Exception) {
			// Ignore
			return null;
		}
	}

	/// <summary>
	/// View-mode check for the signed-in person.
	/// </summary>
	public static bool ShouldDisplay(ModelMetadata metadata, object container)
    {
        return ShouldDisplay(metadata, container, false);
    }

	/// <summary>
	/// Resolves the person from PersonPrincipal.CurrentPersonId so callers need not pass it.
	/// </summary>
	public static bool ShouldDisplay(ModelMetadata metadata, object container, bool edit)
	{
		return ShouldDisplay(metadata, container, PersonPrincipal.CurrentPersonId, edit);
	}

	public static bool ShouldDisplay(ModelMetadata metadata, object container, int personId, bool edit)
	{
		// No container, an unmarked container type, or view mode without a display-fields entry
		// all mean the property is shown unconditionally.
		if (container == null) {
			return true;
		}
		Type containerType = container.GetType();
		if (!Attribute.IsDefined(containerType, typeof(TicketConditionalDisplayAttribute))) {
			return true;
		}
		if (!metadata.AdditionalValues.ContainsKey(AdditionalValues.DisplayFieldsProperty) && !edit) {
			return true;
		}

		string fields = null;
		if (metadata.AdditionalValues.ContainsKey(AdditionalValues.DisplayFieldsProperty)) {
			// The display-fields entry names a container property, and its current string value is
			// the comma-style list that IsInDisplayFields searches.
			fields = (string)containerType.GetProperty((string)metadata.AdditionalValues[AdditionalValues.DisplayFieldsProperty]).GetValue(container, null);
		}
		
		string controlPropertyName = (string)metadata.AdditionalValues[AdditionalValues.ControlProperty];
		
		// The ticket identifier property is looked up in order: one marked KeyAttribute, then one
		// named Id, then one named Ids.
		PropertyInfo id = GetPropertyWithAttribute(containerType, typeof(KeyAttribute)) ?? containerType.GetProperty("Id") ?? containerType.GetProperty("Ids");

		// Get id of ticket
		int ticketId = -1;
		string ticketIds = "";
		// An int identifier selects the single-ticket path, and a string identifier is read as a
		// comma-separated list of ticket ids.
		if (id.PropertyType == typeof(int)) {
			ticketId = (int)id.GetValue(container, null);
		}
		if (id.PropertyType == typeof(string)) {
			ticketIds = (string)id.GetValue(container, null);
		}

		// Get ticket/tickets
		tHdTicket ticket = null;
		List<tHdTicket> tickets = null;
		if (container is tHdTicket) {
			ticket = (tHdTicket)container;
		} else {
			if (id.PropertyType == typeof(int)) {
				ticket = tHdTicket.Get(ticketId);
			}
			if (id.PropertyType == typeof(string)) {
				tickets = new List<tHdTicket>();
				// For example, "12,15" loads tickets 12 and 15, and ids that return no ticket are
				// skipped. An empty string leaves an empty list, so every All check below is true
				// and every case returns true.
				var ids = string.IsNullOrEmpty(ticketIds) ? Array.Empty<string>() : ticketIds.Split(',');
				foreach (var idText in ids) {
					var tid = int.Parse(idText);
					var t = tHdTicket.Get(tid);
					if (t != null) {
						tickets.Add(t);
					}
				}
			}
		}


		// A null list means the int path or a container that is itself a ticket. An identifier of
		// any other type also ends here with no ticket and returns false.
		if (tickets == null) {
			// Single ticket
			
			if (ticket == null) {
				return false;
			}
			// Without a container-supplied list, the ticket section's user show fields decide
			// which fields a person without a section role may see.
			if (fields == null) {
				fields = ticket.Section.sHdSectionUserShowFields;
			}
			// Three role groups are checked separately, and holding any one of them grants
			// SectionRoles.
			bool sectionOperatorRole = tPerson.HaveTicketRole(personId, ticketId, null, tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember);
			bool sectionSolverRole = tPerson.HaveTicketRole(personId, ticketId, null, tPerson.TicketRoles.SectionSolver);
			bool viewerRole = tPerson.HaveTicketRole(personId, ticketId, null, tPerson.TicketRoles.SectionReader | tPerson.TicketRoles.TicketFollower);
			bool SectionRoles = sectionOperatorRole || sectionSolverRole || viewerRole;

			// Most cases require the ticket type to have the backing column and either a section
			// role or the field in the display list. For example, Impact shows for a plain
			// requester only if the type has an Impact column and the list contains
			// thdticket.Impact.
			switch (controlPropertyName) {
				case "sHdTicketSla":
					return SectionRoles || IsInDisplayFields(fields, "liHdTicketSlaId");
				case "PriorityOrder":
					// PriorityOrder and Priority are both gated on the Priority column.
					bool havePriority = ticket.Type.HaveColumn("tHdTicket", "Priority", false);
					return havePriority && (SectionRoles || IsInDisplayFields(fields, "Priority"));
				case "Priority":
					bool havePrioritySelect = ticket.Type.HaveColumn("tHdTicket", "Priority", false);
					return havePrioritySelect && (SectionRoles || IsInDisplayFields(fields, "Priority"));
				case "NextAction":
					return SectionRoles;
				case "iHdTicketSolverOrder":
					bool haveSectionOrder = ticket.Type.HaveColumn("tHdTicket", "iHdTicketSolverOrder", false);
					return SectionRoles && haveSectionOrder;
				case "RelatedAccount":
					bool haveRelatedAccountId = ticket.Type.HaveColumn("tHdTicket", "RelatedAccountId", false);
					return haveRelatedAccountId && (SectionRoles || IsInDisplayFields(fields, "RelatedAccountId"));
				// Unlike RelatedAccount, this case does not check that the ticket type has a
				// RelatedAccountId column.
				case "DisplayRelatedAccount":
					return  SectionRoles || IsInDisplayFields(fields, "RelatedAccountId");
				case "sHdTicketGroup":
					bool haveGroups = ticket.Type.HaveColumn("tHdTicket", "sHdTicketGroup", false);
					return haveGroups && (SectionRoles || IsInDisplayFields(fields, "sHdTicketGroup"));
				case "sHdTicketDeviceCode":
					bool haveDeviceCode = ticket.Type.HaveColumn("tHdTicket", "sHdTicketDeviceCode", false);
					return haveDeviceCode && (SectionRoles || IsInDisplayFields(fields, "sHdTicketDeviceCode"));
				case "Impact":
					bool haveImpact = ticket.Type.HaveColumn("tHdTicket", "Impact", false);
					return haveImpact && (SectionRoles || IsInDisplayFields(fields, "Impact"));
				case "Urgency":
					bool haveUrgency = ticket.Type.HaveColumn("tHdTicket", "Urgency", false);
					return haveUrgency && (SectionRoles || IsInDisplayFields(fields, "Urgency"));
				case "InternalTarget":
					bool haveInternalTarget = ticket.Type.HaveColumn("tHdTicket", "InternalTarget", false);
					return SectionRoles && haveInternalTarget;
				case "InternalTargetSummary":
					bool haveInternalTargetValue = ticket.Type.HaveColumn("tHdTicket", "InternalTarget", false);
					return SectionRoles && haveInternalTargetValue;
				// Other properties are always shown in view mode. In edit mode they are shown only
				// when the ticket type has a column with the control property's name.
				default:
					return !edit || ticket.Type.HaveColumn("tHdTicket", controlPropertyName, false);
			}
		} else {
			// Multiple tickets
			
			if (fields == null) {
				// Every ticket's section list is joined, so a field listed for any one ticket's
				// section counts for the whole selection.
				fields = string.Join(",", tickets.Select(t => t.Section.sHdSectionUserShowFields));
			}
			// Roles must hold for every ticket. A solver on 2 of 3 selected tickets fails that
			// group.
			bool sectionOperatorRole = tickets.All(singleTicket => tPerson.HaveTicketRole(personId, singleTicket.iHdTicketId, null, tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember));
			bool sectionSolverRole = tickets.All(singleTicket => tPerson.HaveTicketRole(personId, singleTicket.iHdTicketId, null, tPerson.TicketRoles.SectionSolver));
			bool viewerRole = tickets.All(singleTicket => tPerson.HaveTicketRole(personId, singleTicket.iHdTicketId, null, tPerson.TicketRoles.SectionReader | tPerson.TicketRoles.TicketFollower));
			bool SectionRoles = sectionOperatorRole || sectionSolverRole || viewerRole;

			switch (controlPropertyName) {
				case "sHdTicketSla":
					return SectionRoles || IsInDisplayFields(fields, "liHdTicketSlaId");
				case "PriorityOrder":
					// Columns must exist in every selected ticket's type for the field to show.
					bool havePriority = tickets.All(singleTicket => singleTicket.Type.HaveColumn("tHdTicket", "Priority", false));
					return havePriority && (SectionRoles || IsInDisplayFields(fields, "Priority"));
				case "Priority":
					bool havePrioritySelect = tickets.All(singleTicket => singleTicket.Type.HaveColumn("tHdTicket", "Priority", false));
					return havePrioritySelect && (SectionRoles || IsInDisplayFields(fields, "Priority"));
				case "NextAction":
					return SectionRoles;
				case "iHdTicketSolverOrder":
					bool haveSectionOrder = tickets.All(singleTicket => singleTicket.Type.HaveColumn("tHdTicket", "iHdTicketSolverOrder", false));
					return SectionRoles && haveSectionOrder;
				case "RelatedAccount":
					bool haveRelatedAccountId = tickets.All(singleTicket => singleTicket.Type.HaveColumn("tHdTicket", "RelatedAccountId", false));
					return haveRelatedAccountId && (SectionRoles || IsInDisplayFields(fields, "RelatedAccountId"));
				case "DisplayRelatedAccount":
					return SectionRoles || IsInDisplayFields(fields, "RelatedAccountId");
				case "sHdTicketGroup":
					bool haveGroups = tickets.All(singleTicket => singleTicket.Type.HaveColumn("tHdTicket", "sHdTicketGroup", false));
					return haveGroups && (SectionRoles || IsInDisplayFields(fields, "sHdTicketGroup"));
				case "sHdTicketDeviceCode":
					bool haveDeviceCode = tickets.All(singleTicket => singleTicket.Type.HaveColumn("tHdTicket", "sHdTicketDeviceCode", false));
					return haveDeviceCode && (SectionRoles || IsInDisplayFields(fields, "sHdTicketDeviceCode"));
				case "Impact":
					bool haveImpact = tickets.All(singleTicket => singleTicket.Type.HaveColumn("tHdTicket", "Impact", false));
					return haveImpact && (SectionRoles || IsInDisplayFields(fields, "Impact"));
				case "Urgency":
					bool haveUrgency = tickets.All(singleTicket => singleTicket.Type.HaveColumn("tHdTicket", "Urgency", false));
					return haveUrgency && (SectionRoles || IsInDisplayFields(fields, "Urgency"));
				case "InternalTarget":
					bool haveInternalTarget = tickets.All(singleTicket => singleTicket.Type.HaveColumn("tHdTicket", "InternalTarget", false));
					return SectionRoles && haveInternalTarget;
				case "InternalTargetSummary":
					bool haveInternalTargetValue = tickets.All(singleTicket => singleTicket.Type.HaveColumn("tHdTicket", "InternalTarget", false));
					return SectionRoles && haveInternalTargetValue;
				default:
					return !edit || tickets.All(singleTicket => singleTicket.Type.HaveColumn("tHdTicket", controlPropertyName, false));
			}
		}
	}

	/// <summary>
	/// The field is prefixed with "thdticket." and then searched case-insensitively as a substring.
	/// "Priority" becomes "thdticket.Priority", which matches
	/// "thdticket.priority,thdticket.impact", and also matches any longer name beginning with that
	/// text.
	/// </summary>
	private static bool IsInDisplayFields(string displayFields, string field)
    {
        if (!field.StartsWith("thdticket."))
        {
            field = "thdticket." + field;
        }
        if (string.IsNullOrEmpty(displayFields))
        {
            return false;
        }
        return displayFields.IndexOf(field, StringComparison.CurrentCultureIgnoreCase) != -1;
    }

    /// <summary>
    /// Returns the first public property carrying the attribute, or null when none does.
    /// </summary>
    private static PropertyInfo GetPropertyWithAttribute(Type type, Type attributeType)
    {
        var properties = type.GetProperties();
        var prop = properties.Where(prop => Attribute.IsDefined(prop, attributeType)).FirstOrDefault();
        return prop;

    }
}
