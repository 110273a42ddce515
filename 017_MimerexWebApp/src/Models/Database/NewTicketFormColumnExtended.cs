/*
 * Describes one column on a configurable new-ticket form, with its order, position, width and
 * title. The width comes from the underlying database column: two units for the four listed names,
 * for Objects and for multiline columns, otherwise one. Columns from the custom ticket table
 * receive a CustomColumns descriptor holding one value seeded from the template value. Other
 * columns pass through unchanged. Two instances are equal when their ColumnId matches.
 */
namespace Mimerex.WebApp.Models.Database
{
    using System.Collections.Generic;
    using System.Linq;
    using Mimerex.WebApp.Infrastructure;
    using Sections.FormEditor;

    public class NewTicketFormColumnExtended:NewTicketFormColumn, ItemModel
    {
        /// <summary>
        /// Names of columns that always span two units, matched against tColumn.sColumn by exact,
        /// case-sensitive comparison.
        /// </summary>
        public static string[] UniqueColumnsName = new string[] { "sHdTicket", "@Description", "@Attachments", "RequestedForPersonId" };

        #region ItemModel
        public override int Order { get; set; }

        public override int? Column { get; set; }

        /// <summary>
        /// Always computed from DbColumn; the setter discards any assigned value, so change
        /// DbColumn instead.
        /// </summary>
        public int ColSpan
        {
            get
            {
                return CalculateColSpan(this.DbColumn);
            }
            set
            {
            }
        }

        public string Title { get; set; }

        public int Id { get; set; }

        public Database.tColumn DbColumn { get; set; }

        public Database.tHdSection.FormColumnType ColumnType { get; set; }

        /// <summary>
        /// Used for initialization custom ticket form with value sended by custom template
        /// or from template start ticket via web address .../Ticket/NewTicket?template=1&amp;shI_value1=sample_value1&amp;shI_value2=test2
        /// </summary>
        public object ValueFromTemplate { get; set; }

        public CustomColumns Custom { get; set; }
        #endregion

        public static int CalculateColSpan(tColumn column)
        {
            if (UniqueColumnsName.Contains(column?.sColumn))
            {
                return 2;
            }

            if (column?.sColumn == "Objects")
            {
                return 2;
            }

            if (column?.Multiline == true)
            {
                return 2;
            }

            return 1;
        }

        /// <summary>
        /// Returns a new list in input order that holds the same instances, with custom-table
        /// columns prepared in place. Every column needs a non-null DbColumn, because it is
        /// dereferenced here.
        /// </summary>
        public static IEnumerable<NewTicketFormColumnExtended> PrepareCustomColumns(int sectionId, IEnumerable<NewTicketFormColumnExtended> columns, string invalidFormat = "")
        {
            var result = new List<NewTicketFormColumnExtended>();
            foreach (var column in columns)
            {
                if (column.DbColumn.sTable == "tHdTicketCust")
                {
                    result.Add(column.PrepareCustomColumn(sectionId, invalidFormat));
                }
                else
                {
                    result.Add(column);
                }
            }
            return result;
        }

        public NewTicketFormColumnExtended PrepareCustomColumn(int sectionId, string invalidFormat)
        {
            // Columns with bUseColumnValue get the ColumnValueWithCustom subtype instead, filled
            // with the same fields.
            var value = new ColumnValue { Column = this.DbColumn, OriginalValue = null, Required = Required, Value = this.ValueFromTemplate, ValueEnabled = true };
            if (DbColumn.bUseColumnValue)
            {
                value = new ColumnValueWithCustom
                {
                    Column = this.DbColumn,
                    OriginalValue = null,
                    Required = this.Required,
                    Value = this.ValueFromTemplate,
                    ValueEnabled = true
                };
            }
            // An existing Custom is kept as it is, so on a repeated call the freshly built value
            // is discarded.
            if (Custom == null)
            {
                // The descriptor targets tHdTicketCust for this column id and section, on behalf
                // of the current person.
                var custom = new CustomColumns
                {
                    Id = this.ColumnId,
                    New = true,
                    AllColumns = false,
                    PersonId = PersonPrincipal.CurrentPersonId,
                    ResolveState = false,
                    SectionId = sectionId,
                    InvalidFormat = invalidFormat,
                    Table = "tHdTicketCust",
                };
                custom.Values = new List<ColumnValue> { value };
                this.Custom = custom;
            }
            return this;
        }

        #region Equals
        /// <summary>
        /// Compares ColumnId only; all other fields are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is NewTicketFormColumnExtended && ((NewTicketFormColumnExtended)obj).ColumnId == this.ColumnId;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
