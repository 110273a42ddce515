/*
 * Models for the link type admin pages: a list page holding its grid, an edit form for one link
 * type with its custom fields, and the custom field item. The edit form starts with defaults for a
 * new link type. Its two list properties build new dropdown items on every read and mark the item
 * matching the current value as selected.
 */
using Mimerex.WebApp.Models.Admin.LinkTypes;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Admin
{
    public class LinkTypesViewModel
    {
        public LinkTypesViewModel()
        {
            Grid = new LinkTypesGrid();
        }

        public LinkTypesGrid Grid { get; set; }
    }

    public class EditLinkTypeViewModel
    {
        /// <summary>
        /// Properties not set after construction keep these values, so a form that omits a field
        /// falls back to them rather than to false or null.
        /// </summary>
        public EditLinkTypeViewModel()
        {
            Directional = true;
            NodeRelationTypeBehaviorId = 1;
            Cyclic = true;
            LineStyle = "solid";
            Multiplicity = Localization.OneToMany;
            LineColor = (new Infrastructure.Color.DefaultColorSchema()).SecondaryAccentColorDark1;
            AffectsNodeHealth = false;
            DeterminesParametersOfCybersecurity = false;
        }

        public int? Id { get; set; }
        public string BeginName { get; set; }
        public string EndName { get; set; }
        public bool Directional { get; set; }
        public bool Cyclic { get; set; }
        public bool AffectsNodeHealth { get; set; }
        public bool DeterminesParametersOfCybersecurity { get; set; }
        public int NodeRelationTypeBehaviorId { get; set; }

        public string LineStyle { get; set; }
        public string LineColor { get; set; }
        /// <summary>
        /// Derived by comparing Multiplicity with the localized OneToMany text, which the dropdown
        /// posts as its value; any other string, ManyToMany included, gives false.
        /// </summary>
        public bool OneToMany { get { return Localization.OneToMany.Equals(Multiplicity); } }
        public string Multiplicity { get; set; }

        public IEnumerable<SelectListItem> LineStylesList
        {
            get
            {
                var result = new List<SelectListItem>();
                // Values are fixed lowercase keys and only the text is localized; Selected uses
                // exact, case-sensitive equality with LineStyle.
                result.Add(new SelectListItem { Text = Localization.Solid, Value = "solid", Selected = "solid" == LineStyle });
                result.Add(new SelectListItem { Text = Localization.Dashed, Value = "dashed", Selected = "dashed" == LineStyle });
                result.Add(new SelectListItem { Text = Localization.Dotted, Value = "dotted", Selected = "dotted" == LineStyle });
                return result;
            }
        }

        public IEnumerable<SelectListItem> OneToManyList
        {
            get
            {
                var result = new List<SelectListItem>();
                // Here the value and the text are both the localized string, which is what
                // Multiplicity stores and OneToMany compares against.
                result.Add(new SelectListItem { Text = Localization.OneToMany, Value = Localization.OneToMany, Selected = Multiplicity == Localization.OneToMany });
                result.Add(new SelectListItem { Text = Localization.ManyToMany, Value = Localization.ManyToMany, Selected = Multiplicity == Localization.ManyToMany });
                return result;
            }
        }
        /// <summary>
        /// Starts as an empty list rather than null, so views can iterate it without a check.
        /// </summary>
        public List<ObjectRelationTypeCustomField> CustomFields { get; set; } = new List<ObjectRelationTypeCustomField>();

        // Form state LinkTypeMapper leaves out of the record it writes back.
        public bool IsRealTime { get; set; }
        public int? MaxNumberOfNodesSourceToDestination { get; set; }
        public int? MaxNumberOfNodesDestinationToSource { get; set; }
        public bool DetermineEffectOnLinkedNodes { get; set; }
        public bool MarkLinkedNodesAsRelated { get; set; }
        public string NodesToDelete { get; set; }
        public bool IsModified { get; set; }
        public bool ChangedShowName { get; set; }
        public string Error { get; set; }
        public string VersionTimestamp { get; set; }
    }

    public class ObjectRelationTypeCustomField
    {
        public int ColumnId { get; set; }
        public string ColumnName { get; set; }
        public bool IsMandatory { get; set; }
        public int TypeId { get; set; }
    }
}
