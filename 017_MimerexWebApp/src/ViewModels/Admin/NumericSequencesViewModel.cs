/*
 * Models for the numeric sequence admin pages: a list page with its grid and an edit form for one
 * sequence. GetModel returns an empty form for id 0; otherwise it loads the record through
 * NumericSequenceService and, for usage 2, the objects initially assigned. ToDatabaseObject turns
 * the form into a tblIdSeq row, and ValidateValues records per-field errors in ModelState.
 */
using Mimerex.WebApp.Models.Admin.NumericSequences;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.ViewModels.Admin
{
    public class NumericSequencesViewModel
    {
        public NumericSequencesViewModel()
        {
            Grid = new NumericSequencesGrid();
        }

        public NumericSequencesGrid Grid { get; set; }
    }

    public class NumericSequenceEditViewModel
    {
        public int Id { get; set; }
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public string Prefix { get; set; }
        public string NextNumber { get; set; }
        public string Suffix { get; set; }
        public int UsageId { get; set; }
        /// <summary>
        /// IsSystem holds only for UsageId 1, and IsForProperty for 2 and also 0, so a form with an
        /// unset UsageId counts as a property sequence.
        /// </summary>
        public bool IsSystem => UsageId == 1;
        public bool IsForProperty => UsageId == 2 || UsageId == 0;

        public IEnumerable<SelectListItem> UsageList
        {
            get
            {
                // Only usages 2 and 3 are offered, so usage 1 cannot be chosen from this list;
                // with UsageId 0 neither item is selected.
                return new List<SelectListItem>()
                {
                    new SelectListItem(){Text = Localization.ObjectProperty, Value = 2.ToString(), Selected = UsageId == 2},
                    new SelectListItem(){Text = Localization.HandoverProtocol, Value = 3.ToString(), Selected = UsageId == 3}
                };
            }
        }
        public string Property { get; set; }
        public int? PropertyId { get; set; }
        public string AssignedClasses { get; set; }
        /// <summary>
        /// Created directly per instance rather than resolved from the container, including for
        /// instances made by the parameterless constructor.
        /// </summary>
        private readonly INumericSequenceService service = new NumericSequenceService();
        public List<SuggestDictModel> ObjectTypesInitial { get; set; } = new List<SuggestDictModel>();

        public NumericSequenceEditViewModel()
        {
        }

        /// <summary>
        /// Id comes from the argument, not from the loaded record.
        /// </summary>
        public NumericSequenceEditViewModel(int id)
        {
            Id = id;
            MapToModel(service.GetById(id));
        }

        private void MapToModel(wIdSeq data)
        {
            Enabled = data.bUse;
            Name = data.sName;
            Prefix = data.txtPrefix;
            NextNumber = data.NextNumber;
            Suffix = data.txtSuffix;
            // A null sequence type becomes 0, which IsForProperty treats as a property usage.
            UsageId = data.IdSeqTypeId.GetValueOrDefault();
            Property = data.sKindName;
            PropertyId = data.liKindId;
        }

        public static NumericSequenceEditViewModel GetModel(int id)
        {
            // Id 0 means a new sequence: nothing is read and every field keeps its default.
            if (id == 0)
            {
                return new NumericSequenceEditViewModel();
            }
            var result = new NumericSequenceEditViewModel(id);

            // Only property sequences load initial objects, so ObjectTypesInitial stays empty for
            // every other usage.
            if (result.UsageId == 2)
            {
                result.LoadInitialObjects();
            }

            return result;
        }

        private void LoadInitialObjects()
        {
            var initialObjects = service.GetInitialObjects(Id);

            // Items are read dynamically, so each must expose Id, Name and IconId; a missing
            // member fails at runtime with a binder error, not at compile time.
            foreach (var initialObject in (IEnumerable<dynamic>)initialObjects)
            {
                ObjectTypesInitial.Add(new SuggestDictModel
                {
                    Id = initialObject.Id,
                    Name = initialObject.Name,
                    IconId = initialObject.IconId
                });
            }
        }

        public tblIdSeq ToDatabaseObject()
        {
            // Only PropertyId is written back; Property, the kind name, is not.
            return new tblIdSeq
            {
                intIdSeqId = Id,
                bUse = Enabled,
                sName = Name,
                txtPrefix = Prefix,
                txtSuffix = Suffix,
                NextNumber = NextNumber,
                liKindId = PropertyId,
                IdSeqTypeId = UsageId
            };
        }

        public void ValidateValues(ModelStateDictionary modelState)
        {
            // Each field is checked on its own, so all errors appear together. Within a field only
            // the first failing rule adds an error; an empty NextNumber, for example, reports only
            // the fill-in error and not the format error.
            if (string.IsNullOrEmpty(Name))
            {
                modelState.AddModelError("Name", Localization.FillInThisField);
            }
            else if (Name.Length > 255)
            {
                modelState.AddModelError("Name", string.Format(Localization.StringMaxLength, Localization.Name, 255));
            }

            if (string.IsNullOrEmpty(NextNumber))
            {
                modelState.AddModelError("NextNumber", Localization.FillInThisField);
            }
            else if (NextNumber.Length > 255)
            {
                modelState.AddModelError("NextNumber", string.Format(Localization.StringMaxLength, Localization.NextNumber, 255));
            }
            else if (!NextNumber.IsDigit())
            {
                modelState.AddModelError("NextNumber", Localization.EnterNumberInRightFormatSentence);
            }

            // Prefix and Suffix are optional; only a length over 255 characters is an error.
            if (!string.IsNullOrEmpty(Prefix) && Prefix.Length > 255)
            {
                modelState.AddModelError("Prefix", string.Format(Localization.StringMaxLength, Localization.Prefix, 255));
            }

            if (!string.IsNullOrEmpty(Suffix) && Suffix.Length > 255)
            {
                modelState.AddModelError("Suffix", string.Format(Localization.StringMaxLength, Localization.Suffix, 255));
            }

            // A property sequence must name a property; other usages may leave PropertyId null.
            if (UsageId == 2)
            {
                if (PropertyId == null)
                {
                    modelState.AddModelError("PropertyId", Localization.FillInThisField);
                }
            }

        }
    }
}
