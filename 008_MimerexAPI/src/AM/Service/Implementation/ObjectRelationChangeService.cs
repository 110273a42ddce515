/*
 * Records one edit to a custom relation field as a NodeRelationCustChange row. NewChange cleans
 * the old and new values and drops edits where they are equivalent. It then looks up the column's
 * declared type and fills the typed old/new slots of the change item using a parser chosen for
 * that type. The item is passed to the repository only when a value was set; an unknown column
 * throws instead.
 */
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.Utils;
using System;

namespace Mimerex.API.AM.Service.Implementation
{
    class ObjectRelationChangeService : ServiceBase, IObjectRelationChangeService
    {
        private IObjectRelationChangeRepository objectRelationChangeRepository;
        private IColumnRepository columnRepository;
        private IPersonRepository personRepository;

        public ObjectRelationChangeService(IObjectRelationChangeRepository objectRelationChangeRepository, IColumnRepository columnRepository, IPersonRepository personRepository)
        {
            this.objectRelationChangeRepository = objectRelationChangeRepository;
            this.columnRepository = columnRepository;
            this.personRepository = personRepository;
        }

        /// <summary>
        /// Returns without writing when the values are equivalent or when the chosen setter reports
        /// failure. It throws when the column does not exist in the "NodeRelationCust" table.
        /// ChangeDate is taken in UTC.
        /// </summary>
        public void NewChange(int relationId, int personId, string columnName, object oldValue, object newValue)
        {
            Log.Trace("{RelationId} {PersonId} {ColumnName} {OldValue} {NewValue}", relationId, personId, columnName, oldValue, newValue);

            // Both values are passed by ref, so the helper may replace them before the equivalence
            // check and before they are stored below.
            NewChangeHelper.NormalizeEmptyStrings(ref oldValue, ref newValue);
            if (NewChangeHelper.AreValuesEquivalent(oldValue, newValue))
                return;

            // The column is always resolved against "NodeRelationCust", so columnName must be a
            // column of that table.
            tColumn column = columnRepository.GetByName("NodeRelationCust", columnName);
            if (column == null)
                throw new Exception(string.Format(Localization.ColumnIdNotExists, columnName));

            var item = new NodeRelationCustChange()
            {
                PersonId = personId,
                ChangeDate = DateTime.UtcNow,
                NodeRelationId = relationId,
                ColumnId = column.iColumnId,
            };

            // Each branch returns early when its setter reports failure, so a value that cannot be
            // parsed for its column type produces no change row.
            switch (column.Type)
            {
                case "bit": if (!NewChangeHelper.TrySetParsedValue(oldValue, newValue, (val) => item.ValueOldBit = val, (val) => item.ValueNewBit = val, NewChangeHelper.TryParseBool)) return; break;
                case "int":
                    // This one int column is stored only as its text form in the nvarchar slots.
                    // Every other int column goes through TryParseIntOrString, which can fill both
                    // the int and the nvarchar slot.
                    if (column.sTable == "tHdTicket" && column.sColumn == "RelatedAccountId")
                    {
                        if (!SetStringValues(item, oldValue, newValue))
                            return;
                        break;
                    }
                    else
                    {
                        if (!NewChangeHelper.TrySetParsedValue(oldValue, newValue, (val) => { item.ValueOldInt = val.IntValue; item.ValueOldNvarchar = val.StringValue; }, (val) => { item.ValueNewInt = val.IntValue; item.ValueNewNvarchar = val.StringValue; }, NewChangeHelper.TryParseIntOrString)) return;
                        break;
                    }
                // "user" columns share the int/nvarchar slots with "int" columns. Their parser
                // comes from a factory given personRepository, so parsing depends on person
                // lookups.
                case "user": if (!NewChangeHelper.TrySetParsedValue(oldValue, newValue, (val) => { item.ValueOldInt = val.IntValue; item.ValueOldNvarchar = val.StringValue; }, (val) => { item.ValueNewInt = val.IntValue; item.ValueNewNvarchar = val.StringValue; }, NewChangeHelper.CreateTryParsePerson(personRepository))) return; break;
                case "date": if (!NewChangeHelper.TrySetParsedValue(oldValue, newValue, (val) => item.ValueOldDate = val, (val) => item.ValueNewDate = val, DateTime.TryParse)) return; break;
                case "datetime": if (!NewChangeHelper.TrySetParsedValue(oldValue, newValue, (val) => item.ValueOldDateTime = val, (val) => item.ValueNewDateTime = val, DateTime.TryParse)) return; break;
                case "float": if (!NewChangeHelper.TrySetParsedValue(oldValue, newValue, (val) => item.ValueOldFloat = val, (val) => item.ValueNewFloat = val, NewChangeHelper.TryParseInvariant)) return; break;
                case "nvarchar": if (!NewChangeHelper.TrySetParsedValue(oldValue, newValue, (val) => item.ValueOldNvarchar = val, (val) => item.ValueNewNvarchar = val, NewChangeHelper.TryParseString)) return; break;
                // Any unlisted type falls back to the text form of the values.
                default:
                    if (!SetStringValues(item, oldValue, newValue))
                        return;
                    break;
            }

            objectRelationChangeRepository.Create(item);
        }

        /// <summary>
        /// Copies the ToString() text of each non-null value into the nvarchar slots. Returns false
        /// only when both values are null, which makes NewChange skip the insert.
        /// </summary>
        private static bool SetStringValues(NodeRelationCustChange item, object oldValue, object newValue)
        {
            bool changed = false;

            if (oldValue != null)
            {
                item.ValueOldNvarchar = oldValue.ToString();
                changed = true;
            }

            if (newValue != null)
            {
                item.ValueNewNvarchar = newValue.ToString();
                changed = true;
            }

            return changed;
        }
    }
}
