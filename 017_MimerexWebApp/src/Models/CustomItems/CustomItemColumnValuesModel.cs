/*
 * Two view models for the list of allowed values of a custom column. CustomItemColumnValuesModel
 * loads a column, builds its value tree and switches the column to value-list mode if needed.
 * EditColumnValueModel reads, numbers and saves one tColumnValue row, persisting through its base
 * entity type and renumbering the column's values after a save. Both open a ConnectionScope around
 * their database calls.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Dapper;
using Dapper.Contrib.Extensions;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Mimerex.WebApp.Models.CustomItems
{
    public class CustomItemColumnValuesModel
    {
        public int ColumnId { get; set; }
        public string Title { get; set; }
        public bool RefreshOpeningWindow { get; set; }
        public ColumnValuesTreeModel Tree { get; set; }
        public CustomItemColumnValuesModel(int id, bool refreshOpeningWindow = true)
        {
            this.ColumnId = id;
            var customItem = tColumn.GetById(id, false);
            this.Title = customItem.sTitle;
            this.Tree = new ColumnValuesTreeModel(id);
            this.RefreshOpeningWindow = refreshOpeningWindow;
            // Opening the values screen implies the column uses a value list, so the flag is set
            // and saved at once when it is off; a flag that is already on causes no write.
            if (!customItem.bUseColumnValue)
            {
                customItem.bUseColumnValue = true;
                using (var connectScope = ConnectionScope.Get())
                {
                    connectScope.Connection.Update(customItem, connectScope.Transaction);
                }
            }
        }
    }

    public class EditColumnValueModel : Database.tColumnValue
    {

        [Required]
        public override string ColumnValueShort { get => base.ColumnValueShort; set => base.ColumnValueShort = value; }

        [Display(Name = nameof(Localization.Order2), ResourceType = typeof(Resources.Localization))]
        public override double nOrder { get; set; }

        /// <summary>
        /// True only when the value's column belongs to table tHdTicketCust; the column is looked
        /// up again on every read of the property.
        /// </summary>
        public bool ShowSectionField
        {
            get
            {
                using (var CS = ConnectionScope.Get())
                {
                    var column = tColumn.GetById(this.liColumnId, false);
                    return column.sTable == "tHdTicketCust";
                }
            }
        }


        public static EditColumnValueModel GetById(int id)
        {
            using (var connectScope = ConnectionScope.Get())
            {
                var conn = connectScope.Connection;
                // Yields null when no row has this id.
                var itemValue = conn.Query<EditColumnValueModel>("select * from tColumnValue where iColumnValueId = @id", new { id = id }, connectScope.Transaction, true).FirstOrDefault();
                return itemValue;
            }
        }

        public EditColumnValueModel()
        {

        }

        public void PrepareNewColumnValue(int itemId, int? parentValueId)
        {
            liColumnId = itemId;
            nOrder = getNextOrder(itemId, parentValueId);
            ParentValue = parentValueId;
        }

        private double getNextOrder(int itemId, int? parentValueId)
        {
            using (var connectScope = ConnectionScope.Get())
            {
                // Numbers a new value one past the highest nOrder in scope: with a parent, the
                // parent and its direct children; with no parent, every value of the column.
                // Example: parent at 3 with children at 4 and 5 gives 6; an empty scope gives 1
                // through ISNULL.
                return connectScope.Connection.ExecuteScalar<double>(@"SELECT ISNULL(MAX(nOrder), 0) + 1 FROM tColumnValue 
                        WHERE liColumnId = @itemId and (iColumnValueId = @parentValueId OR ParentValue = @parentValueId OR @parentValueId IS NULL)",
                        new { itemId = itemId, parentValueId = parentValueId },
                        transaction: connectScope.Transaction);
            }
        }

        public void CreateOrUpdate(bool recalcOrder = true)
        {
            // The long text is overwritten with the short text before each save, so both hold the
            // same value after this method.
            mColumnValue = ColumnValueShort;
            using (var connectScope = ConnectionScope.Get())
            {
                // A zero id marks a new row; the identity returned by the insert is written back
                // so a later call updates the same row.
                if (iColumnValueId != 0)
                {
                    connectScope.Connection.Update((Database.tColumnValue)this, connectScope.Transaction);
                }
                else
                {

                    iColumnValueId = (int)connectScope.Connection.Insert((Database.tColumnValue)this, connectScope.Transaction);
                }
                // Reordering and path rebuilding run for the whole column, not only this value;
                // passing false skips both.
                if (recalcOrder)
                {
                    tColumnValue.UpdateOrder(liColumnId);
                    tColumnValue.UpdateColumnValuePath(liColumnId);
                }
            }
        }
    }
}
