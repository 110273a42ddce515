/*
 * Form data for editing relations from a source object to one or more targets, and for copying
 * relations between objects. GetShownRelationTypes builds the relation-type dropdown from
 * ObjectRelationService and narrows it by the current user's ObjectRelationTypesShown setting
 * unless ShowAllTypes is set.
 */
using Mimerex.API.AM;
using Mimerex.API.Internal;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Mimerex.WebApp.ViewModels.AM.Object.Suggest;


namespace Mimerex.WebApp.ViewModels.AM
{
    public class EditRelationViewModel
    {
        public ObjectSuggestViewModel SourceObject { get; set; }

        public String TargetObjects { get; set; }

        public List<SuggestDictModel> TargetObjectsInitial { get; set; } = new List<SuggestDictModel>();

        public ObjectSuggestViewModel TargetObject { get; set; }

        public int RelationTypeId { get; set; }

        public int? RelationId { get; set; }

        public bool ShowAllTypes { get; set; }

        public Models.Database.CustomColumns CustomCols { get; set; }

        public IEnumerable<SelectListItem> GetShownRelationTypes(int selected)
        {
            var options = new List<SelectListItem>();
            var service = new Service.AM.ObjectRelationService();
            // When ShowAllTypes is true, null is passed as the filter argument in place of the
            // user's ObjectRelationTypesShown value.
            var relationTypes = service.GetSeparateRelationTypes(ShowAllTypes ? null : CurrentUserSettings.ObjectRelationTypesShown.Value);
            // An item is marked selected only when its id equals the selected argument, so a value
            // that matches no type leaves nothing selected.
            options.AddRange(relationTypes.Select(relationType => new SelectListItem
            {
                Selected = relationType.RelationTypeId == selected,
                Value = relationType.RelationTypeId.ToString(),
                Text = relationType.RelationName,
            }));
            return options;
        }
    }

    /// <summary>
    /// Form data for copying relations from SourceObject to the targets, with MoveFromOrigin posted
    /// alongside.
    /// </summary>
    public class CopyRelationsViewModel
    {
        public ObjectSuggestViewModel SourceObject { get; set; }

        public String TargetObjects { get; set; }

        public List<SuggestDictModel> TargetObjectsInitial { get; set; } = new List<SuggestDictModel>();

        public bool MoveFromOrigin { get; set; }

        public bool ShowAllTypes { get; set; }
    }
}
