/*
 * Records one field change on a ticket as a history row, putting the old and new values into typed
 * slots chosen by the column's type. The five-argument overload fixes the table to tHdTicket and
 * forwards to the full overload. The full overload passes both values through
 * NewChangeHelper.NormalizeEmptyStrings and returns early when NewChangeHelper.AreValuesEquivalent
 * says they match. It then resolves the column by id or by table and column name, and fills the
 * TicketChange value properties through NewChangeHelper parsing delegates. A row is inserted only
 * when some branch reports a value was set, and the caller gets the row id or 0.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using System;

namespace Mimerex.API.SD.Service
{
    internal class TicketChangeService : ServiceBase, ITicketChangeService
    {
        private readonly IDbContext dbContext;
        private readonly ITicketChangeRepository ticketChangeRepository;
        private readonly IColumnRepository columnRepository;
        private readonly IPersonRepository personRepository;

        public TicketChangeService(
            IDbContext dbContext,
            ITicketChangeRepository ticketChangeRepository,
            IColumnRepository columnRepository,
            IPersonRepository personRepository)
        {
            this.dbContext = dbContext;
            this.ticketChangeRepository = ticketChangeRepository;
            this.columnRepository = columnRepository;
            this.personRepository = personRepository;
        }

        /// <summary>
        /// Shortcut for columns of tHdTicket: the field name is looked up as a column of that
        /// table, with no column id.
        /// </summary>
        public int NewChange(int ticketId, int authorPersonId, string fieldName, object oldValue, object newValue)
        {
            return NewChange(ticketId, authorPersonId, "tHdTicket", fieldName, oldValue, newValue);
        }

        /// <summary>
        /// When columnId has a value it alone selects the column, and tableName and columnName are
        /// then used only for logging. The result is the inserted change id, or 0 when nothing was
        /// stored.
        /// </summary>
        public int NewChange(int ticketId, int personId, string tableName, string columnName, object oldValue, object newValue, int? columnId = null)
        {
            Log.Trace("{TicketId} {PersonId} {TableName} {ColumnName} {OldValue} {NewValue} {ColumnId}",
                ticketId, personId, tableName, columnName, oldValue, newValue, columnId);

            // Both values are passed by reference, so the equivalence check below sees whatever
            // this call leaves in them.
            NewChangeHelper.NormalizeEmptyStrings(ref oldValue, ref newValue);

            if (NewChangeHelper.AreValuesEquivalent(oldValue, newValue))
            {
                // Returning 0 here means no history row is written for a change that does not
                // change anything.
                return 0;
            }

            tColumn column = null;
            if (columnId.HasValue)
            {
                column = columnRepository.GetById(columnId.GetValueOrDefault());
            }
            else
            {
                column = columnRepository.GetByName(tableName, columnName);
            }

            if (column == null)
            {
                // The message is formatted with columnId.GetValueOrDefault(), so a failed lookup
                // by name reports 0 as the column id.
                throw new Exception(string.Format(Localization.ColumnIdNotExists, columnId.GetValueOrDefault()));
            }

            // The change is stamped in UTC. The value slots stay unset until the switch on the
            // column type fills them.
            var ticketChange = new TicketChange
            {
                PersonId = personId,
                ChangeDate = DateTime.UtcNow,
                TicketId = ticketId,
                ColumnId = column.iColumnId
            };

            var writeRequired = false;

            // Each case picks which pair of typed properties receives the values. The parse
            // delegate's result, or a non-null check, decides writeRequired.
            switch(column.Type)
            {
                case "bit":
                    writeRequired = NewChangeHelper.TrySetParsedValue<bool>(
                        oldValue,
                        newValue,
                        val => ticketChange.ValueOldBit = val,
                        val => ticketChange.ValueNewBit = val,
                        NewChangeHelper.TryParseBool);
                    break;
                
                // "date" and "datetime" both parse with DateTime.TryParse but fill different
                // property pairs.
                case "date":
                    writeRequired = NewChangeHelper.TrySetParsedValue<DateTime>(
                        oldValue,
                        newValue,
                        val => ticketChange.ValueOldDate = val,
                        val => ticketChange.ValueNewDate = val,
                        DateTime.TryParse);
                    break;
                
                case "datetime":
                    writeRequired = NewChangeHelper.TrySetParsedValue<DateTime>(
                        oldValue,
                        newValue,
                        val => ticketChange.ValueOldDatetime = val,
                        val => ticketChange.ValueNewDatetime = val,
                        DateTime.TryParse);
                    break;
                
                // Floats go through TryParseInvariant into double slots.
                case "float":
                    writeRequired = NewChangeHelper.TrySetParsedValue<double>(
                        oldValue,
                        newValue,
                        val => ticketChange.ValueOldFloat = val,
                        val => ticketChange.ValueNewFloat = val,
                        NewChangeHelper.TryParseInvariant);
                    break;
                
                case "int":
                    // RelatedAccountId on tHdTicket is an int column, but its values are stored
                    // unparsed as text. Each side is stored only when it is not null, and either
                    // side alone is enough to write the row.
                    if (column.sTable == "tHdTicket" && column.sColumn == "RelatedAccountId")
                    {
                        if (oldValue != null)
                        {
                            ticketChange.ValueOldNvarchar = oldValue.ToString();
                            writeRequired = true;
                        }
                        if (newValue != null)
                        {
                            ticketChange.ValueNewNvarchar = newValue.ToString();
                            writeRequired = true;
                        }
                    }
                    else
                    {
                        // Each side fills both the int slot and the nvarchar slot from one
                        // IntOrString, so a value can be kept as a number, as text, or both.
                        if (NewChangeHelper.TrySetParsedValue<IntOrString>(
                            oldValue,
                            newValue,
                            val => {
                                ticketChange.ValueOldInt = val.IntValue;
                                ticketChange.ValueOldNvarchar = val.StringValue;
                            },
                            val => {
                                ticketChange.ValueNewInt = val.IntValue;
                                ticketChange.ValueNewNvarchar = val.StringValue;
                            },
                            NewChangeHelper.TryParseIntOrString))
                        {
                            writeRequired = true;
                        }
                    }
                    break;
                
                // "user" columns use a person-aware parser built from personRepository on every
                // call, and they fill the same int and nvarchar pair as plain ints.
                case "user":
                    if (NewChangeHelper.TrySetParsedValue(
                        oldValue,
                        newValue,
                        val => {
                            ticketChange.ValueOldInt = val.IntValue;
                            ticketChange.ValueOldNvarchar = val.StringValue;
                        },
                        val => {
                            ticketChange.ValueNewInt = val.IntValue;
                            ticketChange.ValueNewNvarchar = val.StringValue;
                        },
                        NewChangeHelper.CreateTryParsePerson(personRepository)))
                    {
                        writeRequired = true;
                    }
                    break;
                
                case "nvarchar":
                    writeRequired = NewChangeHelper.TrySetParsedValue<string>(
                        oldValue,
                        newValue,
                        val => ticketChange.ValueOldNvarchar = val,
                        val => ticketChange.ValueNewNvarchar = val,
                        NewChangeHelper.TryParseString);
                    break;
                
                // Any other column type is stored as the ToString text of each non-null side.
                default:
                    if (oldValue != null)
                    {
                        ticketChange.ValueOldNvarchar = oldValue.ToString();
                        writeRequired = true;
                    }
                    if (newValue != null)
                    {
                        ticketChange.ValueNewNvarchar = newValue.ToString();
                        writeRequired = true;
                    }
                    break;
            }

            // The id is read from the entity after Insert returns. When no branch set a value, 0
            // is returned, the same as for unchanged values.
            if (writeRequired)
            {
                ticketChangeRepository.Insert(ticketChange);
                return ticketChange.id;
            }

            return 0;
        }
    }
}
