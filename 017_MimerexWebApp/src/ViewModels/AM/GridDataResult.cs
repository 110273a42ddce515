/*
 * Builds the JSON payload for a client-side grid from three sources: invoice template items,
 * object previews, and object property values. Each public factory returns an IsEmpty result with
 * a message for null or empty input. Otherwise it groups the items by a type key and turns each
 * group into a GridView of columns plus a list of GridDataItem rows. The view and its rows are
 * stored under the same normalized id, so the client finds a view's rows in Datasets by that id.
 * Each row keys its cells with the same ids used as column ids, and DefaultViewId is the first
 * view's id.
 */
using Newtonsoft.Json;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.CsvImport;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.ViewModels.AM
{
    /// <summary>
    /// Serialized grid response; Views and Datasets are parallel, linked by the normalized type id
    /// rather than by position.
    /// </summary>
    public class GridDataResult
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("message")]
        public string? Message { get; set; }

        [JsonProperty("views")]
        public List<GridView> Views { get; set; } = new List<GridView>();

        [JsonProperty("datasets")]
        public Dictionary<string, List<GridDataItem>> Datasets { get; set; } = new Dictionary<string, List<GridDataItem>>();

        /// <summary>
        /// Set only by the empty-input branches of the factories, which return no views or
        /// datasets.
        /// </summary>
        [JsonProperty("isEmpty")]
        public bool IsEmpty { get; set; }

        [JsonProperty("defaultViewId")]
        public string? DefaultViewId { get; set; }

        /// <summary>
        /// Set only by GetModelFromNewObjectModel; the other factories leave it null.
        /// </summary>
        [JsonProperty("totalCount")]
        public int? TotalCount { get; set; }

        [JsonProperty("document")]
        public AMDocumentsModel? Document { get; set; }

        /// <summary>
        /// Groups invoice items by ItemType, one view per type. Items without a type are dropped
        /// whenever at least one item has a type. If none has a type, every item goes into a single
        /// "Item" group. Empty input still counts as Success, with a hint message.
        /// </summary>
        public static GridDataResult GetModelFromInvoiceModel(IEnumerable<InvoiceTemplate> processedItems, AMDocumentsModel documentInfo)
        {
            if (processedItems == null || !processedItems.Any())
            {
                var emptyResult = new GridDataResult
                {
                    Success = true,
                    Message = Localization.PleaseCheckThatFileContainsInvoiceItems,
                    IsEmpty = true
                };
                return emptyResult;
            }

            var itemsByType = processedItems
                .Where(p => !string.IsNullOrEmpty(p.ItemType))
                .GroupBy(p => p.ItemType!)
                .ToDictionary(g => g.Key, g => g.ToList());

            // Fallback so that input where no item has a type still yields one view instead of an
            // empty grid.
            if (!itemsByType.Any())
            {
                itemsByType["Item"] = processedItems.ToList();
            }

            // Create views
            var views = itemsByType.Select(typeGroup => new GridView
            {
                Id = NormalizeId(typeGroup.Key),
                Name = typeGroup.Key,
                Columns = GetColumnsFromInvoiceItems(typeGroup.Value)
            }).ToList();

            var datasets = new Dictionary<string, List<GridDataItem>>();
            foreach (var typeGroup in itemsByType)
            {
                var viewId = NormalizeId(typeGroup.Key);
                var items = typeGroup.Value.Select(item => CreateDatasetItemFromInvoice(item)).ToList();
                datasets[viewId] = items;
            }

            var defaultViewId = views.FirstOrDefault()?.Id ?? "item";
            return new GridDataResult
            {
                Success = true,
                Views = views,
                Datasets = datasets,
                DefaultViewId = defaultViewId,
                Document = documentInfo
            };
        }

        /// <summary>
        /// Unlike the other factories, empty input here reports Success = false. Groups are keyed
        /// by ClassName, and previews whose ClassId is not positive are dropped unless no preview
        /// has a positive ClassId.
        /// </summary>
        public static GridDataResult GetModelFromObjectPreviewModel(IEnumerable<ObjectPreview> processedItems)
        {
            if (processedItems == null || !processedItems.Any())
            {
                var emptyResult = new GridDataResult
                {
                    Success = false,
                    Message = Localization.NoItemsFound,
                    IsEmpty = true
                };
                return emptyResult;
            }

            var itemsByType = processedItems
                .Where(p => p.ClassId > 0)
                .GroupBy(p => new { ClassName = p.ClassName, ClassId = p.ClassId })
                .ToDictionary(g => g.Key.ClassName, g => g.ToList());

            if (!itemsByType.Any())
            {
                itemsByType["Object"] = processedItems.ToList();
            }

            // Create views
            var views = itemsByType.Select(typeGroup => new GridView
            {
                Id = NormalizeId(typeGroup.Key),
                Name = typeGroup.Key,
                Columns = GetColumnsFromObjectPreviewItems(typeGroup.Value)
            }).ToList();

            var datasets = new Dictionary<string, List<GridDataItem>>();
            foreach (var typeGroup in itemsByType)
            {
                var viewId = NormalizeId(typeGroup.Key);
                var items = typeGroup.Value.Select(item => CreateDatasetItemFromObjectPreview(item)).ToList();
                datasets[viewId] = items;
            }

            var defaultViewId = views.FirstOrDefault()?.Id ?? "object";
            return new GridDataResult
            {
                Success = true,
                Views = views,
                Datasets = datasets,
                DefaultViewId = defaultViewId,
            };
        }

        /// <summary>
        /// Builds one view per ObjectType and one row per ObjectId within it. Columns come from all
        /// properties of the group, deduplicated by KindId, and the first property's Name wins for
        /// each KindId.
        /// </summary>
        public static GridDataResult GetModelFromNewObjectModel(IEnumerable<ObjectPropertyValueModel> properties, int count = 1)
        {
            if (properties == null || !properties.Any())
            {
                var emptyResult = new GridDataResult
                {
                    Success = true,
                    Message = Localization.ObjectHasNoPropertiesToShow,
                    IsEmpty = true,
                    TotalCount = 1
                };
                return emptyResult;
            }

            var propertiesByType = properties
                .Where(p => !string.IsNullOrEmpty(p.ObjectType))
                .GroupBy(p => p.ObjectType!)
                .ToDictionary(g => g.Key, g => g.ToList());

            if (!propertiesByType.Any())
            {
                propertiesByType["Object"] = properties.ToList();
            }

            // Create views
            var views = propertiesByType.Select(typeGroup => new GridView
            {
                Id = NormalizeId(typeGroup.Key),
                Name = typeGroup.Key,
                Columns = typeGroup.Value
                    .Select(p => new GridColumn
                    {
                        Id = p.KindId.ToString(),
                        Name = p.Name,
                        Sortable = true,
                        Editable = false
                    })
                    .DistinctBy(c => c.Id)
                    .ToList()
            }).ToList();

            var datasets = new Dictionary<string, List<GridDataItem>>();
            foreach (var typeGroup in propertiesByType)
            {
                var viewId = NormalizeId(typeGroup.Key);
                // Properties are flat, one per object and kind, so they are regrouped by ObjectId
                // to make one row per object.
                var objectGroups = typeGroup.Value.GroupBy(p => p.ObjectId);
                var items = objectGroups.Select(objectGroup => CreateDatasetItem(objectGroup)).ToList();
                datasets[viewId] = items;
            }

            var defaultViewId = views.FirstOrDefault()?.Id ?? "object";
            return new GridDataResult
            {
                Success = true,
                Views = views,
                Datasets = datasets,
                DefaultViewId = defaultViewId,
                TotalCount = properties.Select(p => p.ObjectId).Distinct().Count() * count
            };
        }

        /// <summary>
        /// Columns are taken only from the first item's properties, so later items with other
        /// properties get cells that have no column. The editable "quantity" column always comes
        /// first. A "name" column is added only when the first item has no property named like the
        /// localized Name.
        /// </summary>
        private static List<GridColumn> GetColumnsFromInvoiceItems(List<InvoiceTemplate> items)
        {
            var columns = new List<GridColumn>();
            if (items.Any() && items.FirstOrDefault()?.Properties != null)
            {
                columns.Add(new GridColumn { Id = "quantity", Name = Localization.Quantity, Editable = true });
                if (!items.FirstOrDefault()!.Properties!.Any(x => x.PropertyName == Localization.Name))
                {
                    columns.Add(new GridColumn { Id = "name", Name = Localization.Name, Sortable = true });
                }
                foreach (var prop in items.FirstOrDefault()!.Properties!)
                {
                    // A property named like the localized Quantity, compared case-insensitively,
                    // is skipped because the fixed "quantity" column already shows its number.
                    if (prop.PropertyName.ToLower() != Localization.Quantity.ToLower())
                    {
                        columns.Add(new GridColumn { Id = prop.Id.ToString(), Name = prop.PropertyName, Sortable = true });
                    }
                }
            }
            return columns;
        }

        /// <summary>
        /// The status column is always present, even when there are no properties, and its id
        /// matches the "isNew" cell set on each row.
        /// </summary>
        private static List<GridColumn> GetColumnsFromObjectPreviewItems(List<ObjectPreview> items)
        {
            var columns = new List<GridColumn>();

            columns.Add(new GridColumn { Id = "isNew", Name = Localization.Status, Sortable = true });

            if (items.Any() && items.First().Properties != null)
            {
                var firstItem = items.First();
                foreach (var prop in firstItem.Properties)
                {
                    columns.Add(new GridColumn { Id = prop.KindId.ToString(), Name = prop.Name, Sortable = true });
                }
            }
            return columns;
        }

        /// <summary>
        /// The row Id is the normalized item name, so items with the same name share an Id. Unnamed
        /// items get a fresh GUID. The "quantity" cell holds the NumberValue of the property named
        /// like the localized Quantity, or null if there is none.
        /// </summary>
        private static GridDataItem CreateDatasetItemFromInvoice(InvoiceTemplate item)
        {
            var gridItem = new GridDataItem
            {
                Id = item.Name != null ? NormalizeId(item.Name) : Guid.NewGuid().ToString(),
                TemplateId = item.TemplateId,
                Properties = new Dictionary<string, object>
                {
                    {"name", item.Name ?? string.Empty },
                    {"quantity", item.Properties?.FirstOrDefault(x=>x.PropertyName.ToLower() == Localization.Quantity.ToLower())?.NumberValue ?? null }
                }
            };

            if (item.Properties != null)
            {
                foreach (var prop in item.Properties)
                {
                    var key = prop.Id.ToString();
                    object value;

                    // Each property yields one value: text first, then number, then date, and an
                    // empty string if all are null.
                    if (prop.TextValue != null)
                        value = prop.TextValue;
                    else if (prop.NumberValue != null && prop.NumberValue != null)
                        value = prop.NumberValue.Value;
                    else if (prop.DateValue != null)
                        value = prop.DateValue.Value;
                    else
                        value = string.Empty;

                    // The key is the property Id, matching the column ids from
                    // GetColumnsFromInvoiceItems.
                    gridItem.Properties[key] = value;
                }
            }

            return gridItem;
        }

        private static GridDataItem CreateDatasetItemFromObjectPreview(ObjectPreview item)
        {
            // A fresh GUID per call, so row ids differ between requests for the same preview.
            var gridItem = new GridDataItem
            {
                Id = Guid.NewGuid().ToString(),
                Properties = new Dictionary<string, object>
                {
                    {"isNew", item.IsNew ? Localization.New : Localization.Update },
                }
            };

            if (item.Properties != null)
            {
                foreach (var prop in item.Properties)
                {
                    var key = prop.KindId.ToString();
                    // The key is KindId, matching the column ids from
                    // GetColumnsFromObjectPreviewItems.
                    object value = prop.Value ?? string.Empty;
                    gridItem.Properties[key] = value;
                }
            }

            return gridItem;
        }

        /// <summary>
        /// Turns one object's property values into a row. The "objectId" cell comes from the first
        /// property, since all share the ObjectId they were grouped by.
        /// </summary>
        private static GridDataItem CreateDatasetItem(IEnumerable<ObjectPropertyValueModel> properties)
        {
            var gridItem = new GridDataItem
            {
                Id = Guid.NewGuid().ToString(),
                Properties = new Dictionary<string, object>()
            };

            var first = properties.FirstOrDefault();
            if (first != null)
            {
                gridItem.Properties["objectId"] = first.ObjectId;
            }

            foreach (var prop in properties)
            {
                var key = prop.KindId.ToString();
                // Values are stored as strings and null becomes "". A repeated KindId keeps the
                // last value.
                gridItem.Properties[key] = prop.Value?.ToString() ?? "";
            }

            return gridItem;
        }

        /// <summary>
        /// Turns a type name into a view id and a dataset key. Null or empty gives "object".
        /// Otherwise it lowercases and removes spaces, hyphens, dots and slashes, so "Spare
        /// Part/2.0" becomes "sparepart20" and "Spare-Part" becomes "sparepart".
        /// </summary>
        private static string NormalizeId(string text)
        {
            if (string.IsNullOrEmpty(text)) return "object";

            return text
                .ToLowerInvariant()
                .Replace(" ", "")
                .Replace("-", "")
                .Replace(".", "")
                .Replace("/", "");
        }       
    }
    
    /// <summary>
    /// One grid tab; Id is the key into GridDataResult.Datasets.
    /// </summary>
    public class GridView
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("columns")]
        public List<GridColumn> Columns { get; set; } = new List<GridColumn>();
    }

    /// <summary>
    /// Id must match a key in GridDataItem.Properties for the cell to show under this column.
    /// </summary>
    public class GridColumn
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("sortable")]
        public bool Sortable { get; set; }

        [JsonProperty("editable")]
        public bool Editable { get; set; }

        [JsonProperty("hidden")]
        public bool Hidden { get; set; }
    }

    /// <summary>
    /// One grid row; Properties maps column ids to cell values.
    /// </summary>
    public class GridDataItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Filled only for invoice rows; other rows keep 0.
        /// </summary>
        [JsonProperty("templateid")]
        public int TemplateId { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
    }
}
