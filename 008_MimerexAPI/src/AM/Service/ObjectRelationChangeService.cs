/*
 * Records one history row for a change to a custom column of an object relation. NewChange first
 * normalizes the old and new values and drops the change if they are equivalent. It then looks the
 * column up by name in "NodeRelationCust" and uses the column's Type to choose which typed old/new
 * pair of the change record to fill, through the NewChangeHelper parsers. The row is saved only
 * when at least one value was stored. The three repositories come in through the constructor, and
 * no other state is kept between calls.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;

namespace Mimerex.API.AM.Service;

internal class ObjectRelationChangeService : ServiceBase, IObjectRelationChangeService
{
    private IObjectRelationChangeRepository objectRelationChangeRepository;
    private IColumnRepository columnRepository;
    private IPersonRepository personRepository;

    public ObjectRelationChangeService(IObjectRelationChangeRepository objectRelationChangeRepository,
        IColumnRepository columnRepository, IPersonRepository personRepository)
    {
        this.objectRelationChangeRepository = objectRelationChangeRepository;
        this.columnRepository = columnRepository;
        this.personRepository = personRepository;
    }

    public void NewChange(int relationId, int personId, string columnName, object oldValue, object newValue)
    {
        //Loging more propably than need but debuging of wrong history records is mess
        Log.Trace("{RelationId} {PersonId} {ColumnName} {OldValue} {NewValue}", 
            relationId, personId, columnName, oldValue, newValue);

        // This runs before the equivalence check, so the comparison sees the normalized values
        // rather than the raw ones.
        Utils.NewChangeHelper.NormalizeEmptyStrings(ref oldValue, ref newValue);

        //if values are equals -- skip this change
        if (Utils.NewChangeHelper.AreValuesEquivalent(oldValue, newValue))
        {
            return;
        }

        // The lookup runs only after the equivalence check, so a change with equal values to an
        // unknown column returns silently instead of throwing.
        var column = this.columnRepository.GetByName("NodeRelationCust", columnName);
        if (column == null)
        {
            throw new Exception( string.Format(Resources.Localization.ColumnIdNotExists, columnName));
        }

        // ChangeDate is taken in UTC, and ColumnId comes from the resolved column, not from the
        // name the caller passed.
        var change = new Common.Model.Database.NodeRelationCustChange()
        {
            PersonId = personId,
            ChangeDate = DateTime.UtcNow,
            NodeRelationId = relationId,
            ColumnId = column.iColumnId
        };

        // Stays false unless a branch below stores at least one value, and false means no row is
        // written.
        bool changeValuesSet = false;

        // Type is matched as an exact string. Any type not listed falls to the default branch,
        // which stores plain text.
        switch (column.Type)
        {
            case "bit":
                // The bool returned by TrySetParsedValue becomes changeValuesSet, so a value the
                // parser rejects can leave the change unsaved.
                changeValuesSet = Utils.NewChangeHelper.TrySetParsedValue<bool>(
                        oldValue,
                        newValue,
                        val => change.ValueOldBit = val,
                        val => change.ValueNewBit = val,
                        Utils.NewChangeHelper.TryParseBool);
                break;

            case "date":
                // Both "date" and "datetime" parse with DateTime.TryParse but fill different field
                // pairs, ValueOld/NewDate here and ValueOld/NewDateTime below.
                changeValuesSet = Utils.NewChangeHelper.TrySetParsedValue<DateTime>(
                        oldValue,
                        newValue,
                        val => change.ValueOldDate = val,
                        val => change.ValueNewDate = val,
                        DateTime.TryParse);
                break;

            case "datetime":
                changeValuesSet = Utils.NewChangeHelper.TrySetParsedValue<DateTime>(
                        oldValue,
                        newValue,
                        val => change.ValueOldDateTime = val,
                        val => change.ValueNewDateTime = val,
                        DateTime.TryParse);
                break;

            case "float":
                changeValuesSet = Utils.NewChangeHelper.TrySetParsedValue<double>(
                        oldValue,
                        newValue,
                        val => change.ValueOldFloat = val,
                        val => change.ValueNewFloat = val,
                        Utils.NewChangeHelper.TryParseInvariant);
                break;

            case "int":
                {
                    //hack stored in 2 columns	
                    if (column.sTable == "tHdTicket" && column.sColumn == "RelatedAccountId")
                    {
                        // For this one table/column pair, values skip integer parsing and are
                        // stored as ToString text. A null side stays unset, and the break leaves
                        // the whole switch.
                        if (oldValue != null)
                        {
                            change.ValueOldNvarchar = oldValue.ToString();
                            changeValuesSet = true;
                        }
                        if (newValue != null)
                        {
                            change.ValueNewNvarchar = newValue.ToString();
                            changeValuesSet = true;
                        }
                        break;
                    }
                    // Each parsed IntOrString fills both the int and the nvarchar field of its
                    // side, so one side can carry a number, a text, or both.
                    changeValuesSet = Utils.NewChangeHelper.TrySetParsedValue<Utils.IntOrString>(
                        oldValue,
                        newValue,
                        val =>
                        {
                            change.ValueOldInt = val.IntValue;
                            change.ValueOldNvarchar = val.StringValue;
                        },
                        val =>
                        {
                            change.ValueNewInt = val.IntValue;
                            change.ValueNewNvarchar = val.StringValue;
                        },
                        Utils.NewChangeHelper.TryParseIntOrString);
                    break;
                }
            case "user":
                {
                    // Uses the same int/nvarchar pair layout as "int", but the parser is built
                    // from personRepository, so person lookups happen while the values are parsed.
                    changeValuesSet = Utils.NewChangeHelper.TrySetParsedValue<Utils.IntOrString>(
                        oldValue,
                        newValue,
                        val =>
                        {
                            change.ValueOldInt = val.IntValue;
                            change.ValueOldNvarchar = val.StringValue;
                        },
                        val =>
                        {
                            change.ValueNewInt = val.IntValue;
                            change.ValueNewNvarchar = val.StringValue;
                        },
                        Utils.NewChangeHelper.CreateTryParsePerson(personRepository));
                    break;
                }
            case "nvarchar":
                //its not perfect, but i didnt found better universal method	
                changeValuesSet = Utils.NewChangeHelper.TrySetParsedValue<string>(
                         oldValue,
                         newValue,
                         val => change.ValueOldNvarchar = val,
                         val => change.ValueNewNvarchar = val,
                         Utils.NewChangeHelper.TryParseString);
                break;

            default:
                // Fallback for unlisted types: each non-null side is stored through ToString, and
                // a null side leaves its field empty.
                if (oldValue != null)
                {
                    change.ValueOldNvarchar = oldValue.ToString();
                    changeValuesSet = true;
                }
                if (newValue != null)
                {
                    change.ValueNewNvarchar = newValue.ToString();
                    changeValuesSet = true;
                }
                break;
        }

        // Nothing is persisted when no branch managed to set a value.
        if (changeValuesSet)
        {
            this.objectRelationChangeRepository.Create(change);
        }
    }
}
