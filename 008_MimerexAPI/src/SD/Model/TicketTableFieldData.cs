/*
 * Groups a ticket field, its database field name and its display label in three public fields set
 * by the constructor.
 */
using System.ComponentModel.DataAnnotations;

namespace Mimerex.API.SD.Model
{
    public class TicketTableFieldData
    {
        public TicketField Field;
        public string DatabaseField;
        public string Label;

        public TicketTableFieldData(TicketField field, string databaseField, string label)
        {
            this.Field = field;
            this.DatabaseField = databaseField;
            this.Label = label;
        }
    }
}
