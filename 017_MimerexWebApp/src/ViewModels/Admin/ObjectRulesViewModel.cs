/*
 * View models for object rule pages: list and log pages that build their grids on construction, a
 * tab that takes its grid from a model, a detail view of one rule, and its edit form. A rule names
 * sources, objects to move, a destination and a condition. The detail model holds these as object
 * entries, while the edit form holds them as strings, each with a rule type and a list of
 * initially selected suggestions.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.ObjectRules;
using Mimerex.WebApp.Models.AM.Object;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Admin
{
    public class ObjectRulesViewModel
    {
        public ObjectRulesViewModel()
        {
            Grid = new ObjectRulesGrid();
        }

        public ObjectRulesGrid Grid { get; set; }
    }

    public class ObjectRulesLogViewModel
    {
        public ObjectRulesLogViewModel()
        {
            Grid = new ObjectRulesLogGrid();
        }

        public ObjectRulesLogGrid Grid { get; set; }
    }

    public class ObjectDetailViewModel
    {
        public int Id { get; set; }
        public int? TemplateNodeId { get; set; }
        public bool IsType { get; set; }
        public int IconId { get; set; }
        public string Name { get; set; }
    }

    public class ObjectRuleDetailViewModel
    {
        public int Id { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsCertified { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Source and ObjectsToMove have no initializer and stay null until assigned.
        /// </summary>
        public List<ObjectDetailViewModel> Source { get; set; }
        public List<ObjectDetailViewModel> ObjectsToMove { get; set; }
        public ObjectDetailViewModel Destination { get; set; }
        public string Condition { get; set; }
    }

    public class ObjectDetailObjectRulesTabViewModel
    {
        /// <summary>
        /// Leaves Grid null; the other constructor takes the grid instance from the model.
        /// </summary>
        public ObjectDetailObjectRulesTabViewModel() { }

        public ObjectDetailObjectRulesTabViewModel(ObjectDetailObjectRulesTabModel model)
        {
            Grid = model.Grid;
        }

        public ObjectRulesGrid Grid { get; set; }
    }

    public class ObjectRuleEditViewModel
    {
        public string Name { get; set; }
        public int? Id { get; set; }
        public bool IsPopup { get; set; }
        public bool IsEnabled { get; set; }
        /// <summary>
        /// The Initial lists start empty so views can render them without null checks, while
        /// SqlConditionVariables has no initializer and is null until set.
        /// </summary>
        public List<SuggestDictModel> DestinationInitial { get; set; } = new List<SuggestDictModel>();
        public ObjectRuleType DestinationType { get; set; }
        public string Destination { get; set; }
        public string Description { get; set; }
        public string Source { get; set; }
        public string SourceForType { get; set; }
        public string SourceForObject { get; set; }
        public ObjectRuleType SourceType { get; set; }
        public List<SuggestDictModel> SourceInitial { get; set; } = new List<SuggestDictModel>();
        public string ObjectsToMove { get; set; }
        public ObjectRuleType ObjectsToMoveType { get; set; }
        public List<SuggestDictModel> ObjectsToMoveInitial { get; set; } = new List<SuggestDictModel>();
        public List<NestedDropdownListItem> SqlConditionVariables { get; set; }
        public int? DestinationObjectId { get; set; }
        public int? DestinationTypeId { get; set; }
        public string Condition { get; set; }
    }
}
