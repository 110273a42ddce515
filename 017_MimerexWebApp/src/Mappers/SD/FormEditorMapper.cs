using System.Diagnostics.CodeAnalysis;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.ViewModels.Admin.FormEditor;
using Riok.Mapperly.Abstractions;

#nullable enable
namespace Mimerex.WebApp.Mappers.SD
{
    [Mapper(
            AllowNullPropertyAssignment = false,
            IgnoreObsoleteMembersStrategy = IgnoreObsoleteMembersStrategy.Both,
            UseDeepCloning = false,
            EnumMappingStrategy = EnumMappingStrategy.ByName,
            EnumMappingIgnoreCase = false
        )]
    internal static partial class FormEditorMapper
    {
        // ////////////
        // tColumn →
        // ////////////

        [MapProperty(nameof(tColumn.bUseColumnValue), nameof(ColumnModel.UseColumnValue))]
        [MapProperty(nameof(tColumn.Type), nameof(ColumnModel.DataType))]
        [MapProperty(nameof(tColumn.Multiline), nameof(ColumnModel.Multiline))]
        [MapProperty(nameof(tColumn.sTitle), nameof(ColumnModel.Title))]
        [MapProperty(nameof(tColumn.iColumnId), nameof(ColumnModel.Id))]
        [MapProperty(nameof(tColumn.sColumn), nameof(ColumnModel.ColumnName))]
        [MapProperty(nameof(tColumn.sTable), nameof(ColumnModel.TableName))]
        // tColumn.Type is the column's data type (DataType above), not the form's ColumnType the caller sets
        [MapperIgnoreTarget(nameof(ColumnModel.Type))]
        public static partial ColumnModel? ToColumnModel(this tColumn? source);

        // ////////////
        // NewTicketFormSectionModel →
        // ////////////

        [MapProperty(nameof(NewTicketFormSectionModel.id), nameof(SectionModel.Id))]
        [MapProperty(nameof(NewTicketFormSectionModel.Name), nameof(SectionModel.Title))]
        [MapProperty(nameof(NewTicketFormSectionModel.Expand), nameof(SectionModel.Expand))]
        [MapProperty(nameof(NewTicketFormSectionModel.SectionId), nameof(SectionModel.SectionId))]
        [MapProperty(nameof(NewTicketFormSectionModel.Order), nameof(SectionModel.Order))]
        [UserMapping(Default = true)]
        public static partial SectionModel? ToSectionModel(this NewTicketFormSectionModel? source);


        // ////////////
        // SectionModel →
        // ////////////

        [MapProperty(nameof(SectionModel.Id), nameof(NewTicketFormSectionModel.id))]
        [MapProperty(nameof(SectionModel.Title), nameof(NewTicketFormSectionModel.Name))]
        [MapProperty(nameof(SectionModel.Expand), nameof(NewTicketFormSectionModel.Expand))]
        [MapProperty(nameof(SectionModel.SectionId), nameof(NewTicketFormSectionModel.SectionId))]
        [MapProperty(nameof(SectionModel.Order), nameof(NewTicketFormSectionModel.Order))]
        [UserMapping(Default = true)]
        public static partial NewTicketFormSectionModel? ToNewTicketFormSection(this SectionModel? source);


        // ////////////
        // IEnumerable<NewTicketFormSectionModel> →
        // ////////////

        /// <summary>
        /// Translates list of NewTicketFormSectionModel (which are created from the database) to List<SectionModel>, which is used to create administration HTML
        /// </summary>
        public static List<SectionModel> ToSectionModelList(this IEnumerable<NewTicketFormSectionModel>? source)
            => source?.Select(ToSectionModel).ToList()
            ?? [];


        // ////////////
        // (Form editor model to admin view model)
        // ////////////

        /// <param name="model">Form editor model to map</param>
        /// <remarks>
        /// BEWARE! Mappings not generated since there is no official support for protected members (FormItems in this case) being part of mapping candidates.
        /// Generated method was wrapped. BE SURE TO UPDATE THIS LOGIC WHEN REGENERATING MAPPINGS!
        /// </remarks>
        [UserMapping(Default = true)]
        public static FieldsForNewTicketFormViewModel ToViewModel(SectionFormEditorModel model)
        {
            // The generated method returns null only for a null input, and model is not null here,
            // so the result is dereferenced without a check.
            var a = ToViewModelGenerated(model);
            // A null FormItems list becomes an empty list, so the view always gets a non-null
            // FormItems. Each item goes through MapItemToViewModel so that text blocks, columns
            // and sections use their own mappings.
            a.FormItems = model.FormItems?.Select(MapItemToViewModel)?.ToList() ?? [];
            // Items are sorted by Order because the page renders them in list order. OrderBy is
            // stable, so items with equal Order keep the order they came in. For example, orders
            // 3, 1, 1 become 1, 1, 3, and the two 1s keep their relative positions.
            a.FormItems = a.FormItems.OrderBy(x => x.Order).ToList();
            return a;
        }
        /// <summary>
        /// FormItems is ignored here because the wrapper fills it. Without this attribute, Mapperly
        /// would try to map FormItems itself.
        /// </summary>
        [MapperIgnoreSource(nameof(SectionFormEditorModel.FormItems))] // This is done in overlayed method
        [UserMapping(Default = false)] // This is done in overlay
        [MapProperty(nameof(SectionFormEditorModel.RequestNameTemplate), nameof(FieldsForNewTicketFormViewModel.RequestNameTemplate))]
        [MapProperty(nameof(SectionFormEditorModel.MultiEditRequestNameEnabled), nameof(FieldsForNewTicketFormViewModel.MultiEditRequestNameEnabled))]
        [MapProperty(nameof(SectionFormEditorModel.ObjectsFieldName), nameof(FieldsForNewTicketFormViewModel.ObjectsFieldName))]
        [MapProperty(nameof(SectionFormEditorModel.MultiEditObjectEnabled), nameof(FieldsForNewTicketFormViewModel.MultiEditObjectEnabled))]
        [MapProperty(nameof(SectionFormEditorModel.MultiEditTicketDescriptionCustomNameEnabled), nameof(FieldsForNewTicketFormViewModel.MultiEditTicketDescriptionCustomNameEnabled))]
        [MapProperty(nameof(SectionFormEditorModel.UseDescriptionFieldName), nameof(FieldsForNewTicketFormViewModel.UseDescriptionFieldName))]
        [MapProperty(nameof(SectionFormEditorModel.MultiEditObjectsFieldNameEnabled), nameof(FieldsForNewTicketFormViewModel.MultiEditObjectsFieldNameEnabled))]
        private static partial FieldsForNewTicketFormViewModel? ToViewModelGenerated(
            SectionFormEditorModel? model
        );


        // ////////////
        // StateFormViewData →
        // ////////////

        /// <param name="data">Form editor model to map</param>
        /// <remarks>
        /// BEWARE! Mappings not generated since there is no official support for protected members (Items in this case) being part of mapping candidates.
        /// Generated method was wrapped. BE SURE TO UPDATE THIS LOGIC WHEN REGENERATING MAPPINGS!
        /// </remarks>
        [UserMapping(Default = true)]
        public static FormViewViewModel ToFormViewViewModel(this StateFormViewData data)
        {
            // The result is used without a null check because data is a non-null parameter. A null
            // data argument would throw on the Items access on the next line.
            var a = ToFormViewViewModelGenerated(data);
            // Items is not null-guarded here, unlike FormItems in the section mapping. Every item
            // is routed through MapItemToViewModel, so derived item types keep their specific view
            // model.
            a.Items = data.Items.Select(MapItemToViewModel).ToList();
            return a;
        }
        /// <summary>
        /// Items is left to the wrapper, and Default = false keeps Mapperly from choosing this
        /// nullable variant for nested mappings.
        /// </summary>
        [MapperIgnoreSource(nameof(StateFormViewData.Items))] // This is done in the overlayed method
        [UserMapping(Default = false)] // This is done in the overlay
        [MapProperty(nameof(StateFormViewData.HasCustomJavascript), nameof(FormViewViewModel.HasCustomJavascript))]
        [MapProperty(nameof(StateFormViewData.JavascriptUrl), nameof(FormViewViewModel.JavascriptUrl))]
        [MapProperty(nameof(StateFormViewData.EditorFormUrl), nameof(FormViewViewModel.EditFormUrl))]
        private static partial FormViewViewModel? ToFormViewViewModelGenerated(this StateFormViewData? data);

        // ////////////
        // (ItemModel → IFormEditorItemViewModel)
        // ////////////

        private static IFormEditorItemViewModel MapItemToViewModel(ItemModel item) => item switch
        {
            TextBlockModel tb => tb.ToViewModel(),
            ColumnModel col => col.ToViewModel(),
            SectionModel sec => sec.ToViewModel(),
            _ => ToViewModel(item) // This will use generated derived types and base types mapping methods
        };


        // ////////////
        // ItemModel → IFormEditorItemViewModel
        // ////////////

        [UserMapping(Default = true)]
        [MapDerivedType<ColumnModel, ColumnFieldViewModel>]
        [MapDerivedType<SectionModel, SectionFieldViewModel>]
        [MapDerivedType<TextBlockModel, TextBlockFieldViewModel>]
        public static partial IFormEditorItemViewModel? ToViewModel(ItemModel? item);


        // ////////////
        // ColumnModel → ColumnFieldViewModel
        // ////////////

        public static partial ColumnFieldViewModel? ToViewModel(this ColumnModel? col);


        // ////////////
        // SectionModel → SectionFieldViewModel
        // ////////////

        public static partial SectionFieldViewModel? ToViewModel(this SectionModel? sec);


        // ////////////
        // TextBlockModel → TextBlockFieldViewModel
        // ////////////
        [UserMapping(Default = false)] // This is done in the overlay
        [MapProperty(nameof(TextBlockModel.TextHtml), nameof(TextBlockFieldViewModel.TextHtml))]
        [MapProperty(nameof(TextBlockModel.IntextImagesUniqueUploadId), nameof(TextBlockFieldViewModel.IntextImagesUniqueUploadId))]
        private static partial TextBlockFieldViewModel? ToViewModelGenerated(this TextBlockModel? tb);

        /// <summary>
        /// This wrapper is the default mapping for text blocks, so any nested mapping of a
        /// TextBlockModel also gets PlainText and Title set.
        /// </summary>
        [UserMapping(Default = true)]
        public static TextBlockFieldViewModel ToViewModel(this TextBlockModel tb)
        {
            // The generated result is non-null for a non-null text block, so its properties are
            // set directly.
            var a = ToViewModelGenerated(tb);
            // PlainText is computed from the model rather than mapped because it is not a plain
            // property copy.
            a.PlainText = tb.GetPlainText();
            // The title shown in the editor list is the block's plain text, so both properties
            // carry the same string.
            a.Title = a.PlainText;
            return a;
        }

        // ////////////
        // NewFieldEditmodel → NewFieldEditViewModel
        // ////////////

        [MapperIgnoreSource(nameof(NewFieldEditModel.ColumnValues))] // This is done in the overlayed method
        [UserMapping(Default = false)] // This is done in the overlay
        [MapProperty(nameof(NewFieldEditModel.IsNew), nameof(NewFieldEditViewModel.IsNew))]
        [MapProperty(nameof(NewFieldEditModel.iColumnId), nameof(NewFieldEditViewModel.iColumnId))]
        [MapProperty(nameof(NewFieldEditModel.sTitle), nameof(NewFieldEditViewModel.sTitle))]
        [MapProperty(nameof(NewFieldEditModel.TypeName), nameof(NewFieldEditViewModel.TypeName))]
        [MapProperty(nameof(NewFieldEditModel.TypeList), nameof(NewFieldEditViewModel.TypeList))]
        [MapProperty(nameof(NewFieldEditModel.RoleId), nameof(NewFieldEditViewModel.RoleId))]
        [MapProperty(nameof(NewFieldEditModel.Precision), nameof(NewFieldEditViewModel.Precision))]
        [MapProperty(nameof(NewFieldEditModel.mDescription), nameof(NewFieldEditViewModel.mDescription))]
        [MapProperty(nameof(NewFieldEditModel.Multiline), nameof(NewFieldEditViewModel.Multiline))]
        [MapProperty(nameof(NewFieldEditModel.IsBit), nameof(NewFieldEditViewModel.IsBit))]
        [MapProperty(nameof(NewFieldEditModel.AllowDifferentValues), nameof(NewFieldEditViewModel.AllowDifferentValues))]
        [MapProperty(nameof(NewFieldEditModel.ColumnValuesString), nameof(NewFieldEditViewModel.ColumnValuesString))]
        [MapProperty(nameof(NewFieldEditModel.ShowDragAndDropEditor), nameof(NewFieldEditViewModel.ShowDragAndDropEditor))]
        [MapProperty(nameof(NewFieldEditModel.Localize), nameof(NewFieldEditViewModel.Localize))]
        private static partial NewFieldEditViewModel? ToViewModelGenerated(this NewFieldEditModel? model);

        /// <summary>
        /// BEWARE! Manual mapping of NewFieldEditModel to NewFieldEditViewModel.
        /// Mappings not generated since there is no official support for protected members (ColumnValues in this case) being part of mapping candidates.
        /// Generated method was wrapped. BE SURE TO UPDATE THIS LOGIC WHEN REGENERATING MAPPINGS!
        /// </summary>
        [UserMapping(Default = true)]
        public static NewFieldEditViewModel ToViewModel(this NewFieldEditModel model)
        {
            // The generated method maps every property except ColumnValues, which is filled in on
            // the next line.
            var a = ToViewModelGenerated(model);
            // Each column value is copied into a new view model with only its text and id. This is
            // a deferred Select, so it runs again every time ColumnValues is enumerated, and it
            // reflects the contents of model.ColumnValues at that time.
            a.ColumnValues = model.ColumnValues
                    .Select(cv => new CustomValueFieldViewModel
                    {
                        mColumnValue = cv.mColumnValue,
                        iColumnValueId = cv.iColumnValueId
                    });
            return a;
        }


        // ////////////
        // EditFormTextBlock → EditTextBlockFieldViewModel
        // ////////////
        [UserMapping(Default = true)]
        public static partial EditTextBlockFieldViewModel? ToViewModel(this EditFormTextBlock? model);


        // ////////////
        // SectionJavascriptModel → JavascriptViewModel
        // ////////////
        /// <remarks>
        /// Mapping from:
        /// • - https://mapperly.riok.app/docs/static-methods/
        /// • - https://mapperly.riok.app/docs/static-methods/#calling-static-generated-methods
        /// </remarks>
        [UserMapping(Default = false)]
        public static JavascriptViewModel? ToJavascriptViewModel(this SectionJavascriptModel? data) => data is null ? new() : ToJavascriptViewModelGenerated(data);
        /// <summary>
        /// A null input is handled by the public wrapper above, which returns an empty view model
        /// instead of null. The generated method therefore only ever receives non-null data.
        /// </summary>
        [MapProperty(nameof(SectionJavascriptModel.id), nameof(JavascriptViewModel.id))]
        [MapProperty(nameof(SectionJavascriptModel.SectionId), nameof(JavascriptViewModel.SectionId))]
        [MapProperty(nameof(SectionJavascriptModel.SectionName), nameof(JavascriptViewModel.SectionName))]
        [MapProperty(nameof(SectionJavascriptModel.StatusId), nameof(JavascriptViewModel.StatusId))]
        [MapProperty(nameof(SectionJavascriptModel.StateName), nameof(JavascriptViewModel.StateName))]
        [MapProperty(nameof(SectionJavascriptModel.Javascript), nameof(JavascriptViewModel.Javascript))]
        private static partial JavascriptViewModel? ToJavascriptViewModelGenerated(this SectionJavascriptModel? data);
    }
}
