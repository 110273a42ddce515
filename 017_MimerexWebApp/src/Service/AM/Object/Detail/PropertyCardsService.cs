/*
 * Loads the property rows of one object, turns each row into a card item and groups the items into
 * category blocks for display. GetPropertyCardsAsync drives the flow: GetRowsAsync has
 * PropertiesGrid build the SQL and runs it through Dapper on the connection and transaction of a
 * ConnectionScope, and CreateItem maps each row. GroupIntoBlocks then places a copy of each item
 * in every category it names. Blocks are ordered with the general block first, then by name, and
 * items within a block by order, then by name.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.ViewModels.AM.Object;
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Service.AM.Object.Detail.Interfaces;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Service.AM.Object.Detail
{
    public class PropertyCardsService : IPropertyCardsService
    {
        public async Task<PropertyCardsViewModel> GetPropertyCardsAsync(
           int objectId,
           CancellationToken cancellationToken)
        {
            var rows = await GetRowsAsync(objectId, cancellationToken);

            // CreateItem returns null when the row's JSON deserializes to null, and those rows are
            // dropped here.
            var items = rows
                .Select(CreateItem)
                .Where(i => i != null)
                .ToList();

            return new PropertyCardsViewModel
            {
                ObjectId = objectId,
                Blocks = GroupIntoBlocks(items)
            };
        }

        private static async Task<List<IDictionary<string, object>>> GetRowsAsync(
            int objectId,
            CancellationToken cancellationToken)
        {
            var grid = new PropertiesGrid(objectId);

            var (sql, parameters) = grid.BuildPropertiesQuery();

            using var scope = ConnectionScope.Get();

            var rows = await scope.Connection.QueryAsync<dynamic>(
                new CommandDefinition(
                    sql,
                    parameters,
                    scope.Transaction,
                    cancellationToken: cancellationToken));

            // Dapper's dynamic rows implement IDictionary<string, object>, so column names become
            // the keys that the Get helpers look up.
            return rows.Cast<IDictionary<string, object>>().ToList();
        }

        private static PropertyCardItemViewModel CreateItem(
            IDictionary<string, object> row)
        {
            // Serializing the row to JSON lets the columns bind by name onto
            // EditPropertyValueViewModel, and the same JSON is kept as RowDataJson.
            var json = JsonConvert.SerializeObject(row);

            var value =
                JsonConvert.DeserializeObject<EditPropertyValueViewModel>(json);

            if (value == null)
            {
                return null;
            }

            // LoadValues runs before any of the value's properties are read below.
            value.LoadValues();

            // Columns that are missing or null read as null, false or 0, so a row without
            // ParentNodeId counts as not inherited.
            return new PropertyCardItemViewModel
            {
                KindId = value.KindId,
                NodeId = value.NodeId,

                Name = GetString(row, "LocalizedName"),
                DisplayValue = GetDisplayValue(value),

                RowDataJson = json,
                Value = value,

                CanModify = value.CanModify,
                IsInherited = GetInt(row, "ParentNodeId") > 0,

                InheritedFromName = GetString(row, "NodeName"),
                IsDetected = GetBool(row, "Detected"),
                IsFromAd = GetBool(row, "FromAD"),
                IsRequired = GetBool(row, "RequiredProp"),
                IsUsedInName = GetBool(row, "UsedInName"),

                Order = GetInt(row, "iOrder"),
                State = GetString(row, "State"),

                Categories = SplitCategories(
                    GetString(row, "Category"))
            };
        }

        private static string GetDisplayValue(
            EditPropertyValueViewModel value)
        {
            // The date check comes before the number check, so a value flagged as both is shown as
            // a date. With no date, the result is an empty string.
            if (value.IsDate)
            {
                return value.DateTimeValue == null || !value.DateTimeValue.HasValue
                    ? string.Empty
                    : value.DateTimeValue.Date;

            }

            if (value.IsNumber)
            {
                // The number is formatted to the value's Precision, and a null number gives an
                // empty string.
                return value.DoubleValue == null
                    ? string.Empty
                    : value.DoubleValue.Value.ToLocalizedString(value.Precision);
            }

            // Any other kind falls back to the string value, with null shown as empty.
            return value.StringValue ?? string.Empty;
        }

        private static List<string> SplitCategories(string category)
        {
            if (string.IsNullOrWhiteSpace(category))
            {
                return new List<string>();
            }

            // For " Network, network ,,Hardware" the result is ["Network", "Hardware"]. Entries
            // are trimmed, empty ones are removed, and duplicates are compared case-insensitively,
            // keeping the first spelling.
            return category
                .Split(
                    ',',
                    StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        private static List<PropertyCardBlockViewModel> GroupIntoBlocks(
            List<PropertyCardItemViewModel> items)
        {
            // The case-insensitive keys let "Network" and "network" from different items share one
            // block, named with the spelling met first.
            var blocks =
                new Dictionary<string, PropertyCardBlockViewModel>(
                    StringComparer.CurrentCultureIgnoreCase);

            foreach (var item in items)
            {
                // An item with no categories goes into the general block.
                var categories = item.Categories.Count > 0
                    ? item.Categories
                    : new List<string>
                    {
                    PropertyCardsViewModel.GeneralCategoryName
                    };

                foreach (var categoryName in categories)
                {
                    if (!blocks.TryGetValue(
                        categoryName,
                        out var block))
                    {
                        block = new PropertyCardBlockViewModel
                        {
                            Name = categoryName,
                            Key = CreateBlockKey(categoryName),

                            IsGeneral = string.Equals(
                                categoryName,
                                PropertyCardsViewModel.GeneralCategoryName,
                                StringComparison.CurrentCultureIgnoreCase)
                        };

                        blocks.Add(
                            categoryName,
                            block);
                    }

                    // Each block gets its own copy, so an item listed in two categories appears in
                    // both, with a different FieldPrefix in each.
                    block.Items.Add(
                        CloneForBlock(
                            item,
                            block.Key));
                }
            }

            foreach (var block in blocks.Values)
            {
                // Items are sorted by their order column, and ties are sorted by display name.
                block.Items = block.Items
                    .OrderBy(i => i.Order)
                    .ThenBy(
                        i => i.Name,
                        StringComparer.CurrentCulture)
                    .ToList();
            }

            // Ordering by the descending IsGeneral flag puts true first, so the general block
            // leads and the rest follow alphabetically.
            return blocks.Values
                .OrderByDescending(b => b.IsGeneral)
                .ThenBy(
                    b => b.Name,
                    StringComparer.CurrentCulture)
                .ToList();
        }

        private static PropertyCardItemViewModel CloneForBlock(
            PropertyCardItemViewModel item,
            string blockKey)
        {
            var clone = item.MemberwiseCloneItem();

            // Block key "pc-network" and KindId 12 give the prefix "pc-network_12", which keeps
            // the field names of the same property distinct across blocks.
            clone.FieldPrefix = $"{blockKey}_{item.KindId}";

            return clone;
        }

        private static string CreateBlockKey(string category)
        {
            // Every character that is not a letter or digit becomes '-', so "IT & Net" becomes
            // "IT---Net" and then "pc-it---net".
            var safeValue = new string(
                category
                    .Select(c => char.IsLetterOrDigit(c) ? c : '-')
                    .ToArray());

            return "pc-" + safeValue.ToLowerInvariant();
        }

        private static string GetString(
            IDictionary<string, object> row,
            string key)
        {
            // The result is null when the column is absent or null, and otherwise the value's
            // string form.
            return row.TryGetValue(key, out var value) && value != null
                ? Convert.ToString(value)
                : null;
        }

        private static bool GetBool(
            IDictionary<string, object> row,
            string key)
        {
            // The result is false when the column is absent or null.
            return row.TryGetValue(key, out var value)
                && value != null
                && Convert.ToBoolean(value);
        }

        private static int GetInt(
            IDictionary<string, object> row,
            string key)
        {
            // The result is 0 when the column is absent or null.
            return row.TryGetValue(key, out var value) && value != null
                ? Convert.ToInt32(value)
                : 0;
        }
    }
}
