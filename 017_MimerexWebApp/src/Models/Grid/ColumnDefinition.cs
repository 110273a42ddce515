/*
 * Describes one grid column apart from any user: its caption, source database column or SQL
 * expression, SQL type, view and display flags. From these it derives what the query and rendering
 * code need: a default cell view from the SQL type, a DbType for parameters, an escaped name for
 * filtering and ordering, and a parameter name. The full constructor builds a displayed column,
 * and the short one builds a hidden data-only column. Save writes a hidden placeholder element for
 * configuration XML.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using Mimerex.Global;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Grid
{
    public class ColumnDefinition
    {
        /// <summary>
        /// Bit flags combined per column; gccfAlignMask covers the four alignment bits 0x10 to
        /// 0x80, so the alignment part can be isolated from the rest.
        /// </summary>
        [Flags]
        public enum EGridListHeaderDataFlag
        {
            gccfSortable = 0x1,
            gccfSortDesc = 0x2,
            gccfNoFilter = 0x4,
            gccfFilter = 0x8,
            gccfAlignDefault = 0x10,
            gccfAlignLeft = 0x20,
            gccfAlignCenter = 0x40,
            gccfAlignRight = 0x80,
            gccfAlignMask = 0xf0,
            gccfWrapText = 0x100,
            gccfAutoWidth = 0x400,       // Please do not used explicit width for this column.
            gccfPermanentCheckbox = 0x800,
            gccfAllowFilterVariables = 0x1000,      // User can use text variables in filter text.
            gccfDontDisplayInCompactMode = 0x2000,
            gccfName = 0x4000,
            gccfHoursAndMinutesFormat = 0x8000,
            gccfAlwaysFetch = 0x10000, // z DB se vždy natáhne, i když se nezobrazuje - lze použít jen u cells
            gccfEditValue = 0x20000, //grid si zejména bere jeho DB sloupec pro donačítání a vznikajcí objekt v cellDiv má dovolenou editovaci a ukládání. Používá se např. v custom indentace se sekundami
            gccfAlwaysFetchNoClientRender = 0x40000,
        }

        private string _DisplayDbColumn = null;
        private string _orderBy = null;
        private string _ParamName;

        public int      Index { get; set; }
        public string   Caption { get; set; }
        public string   CustomClass { get; set; }

        /// <summary>
        /// Setting the column name also recomputes ParamName, so ModifyParamName must already hold
        /// its value when this is assigned.
        /// </summary>
        public string DisplayDbColumn 
        {
            get => _DisplayDbColumn;
            set
            {
                _DisplayDbColumn = value;
                ParamName = value;  
            }
        }

        public System.Data.SqlDbType Type { get; set; }
        public bool Display { get; set; }
        public string Id { get; set; }      // id z CSV modulu pro komunikaci
        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public string Expression { get; set; }

        public string ViewName { get; set; }

        public EGridListHeaderDataFlag Flags { get; set; }
        public bool Slow { get; set; }
        public bool OrderNullLast { get; set; }
        /// <summary>
        /// Passed to the type-based default cell view under the key "precision".
        /// </summary>
        public int? Precision { get; set; }
        /// <summary>Shown in the cell in place of a null value (the value itself stays null).</summary>
        public object VisualDefaultValue { get; set; }
        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public ColumnDefinition ParentColumnDefinition { get; set; }

        /// <summary>
        /// Types without a case, such as Decimal or VarChar, fall back to the empty cell view.
        /// </summary>
        public string DefaultViewName
        {
            get
            {
                switch(this.Type)
                {
                    case (System.Data.SqlDbType.DateTime):
                    case (System.Data.SqlDbType.DateTime2):
                        return "Grid/Cells/DateTimeCell";
                    case (System.Data.SqlDbType.Date):
                        return "Grid/Cells/DateCell";
                    case (System.Data.SqlDbType.BigInt):
                    case (System.Data.SqlDbType.Int):
                    case (System.Data.SqlDbType.TinyInt):
                        return "Grid/Cells/IntegerCell";
                    case (System.Data.SqlDbType.Float):
                        return "Grid/Cells/FloatCell";
                    case (System.Data.SqlDbType.NVarChar):
                        return "Grid/Cells/StringCell";
                    case (System.Data.SqlDbType.Bit):
                        return "Grid/Cells/BoolCell";
                    default:
                        return "Grid/Cells/EmptyCell";
                }
            }
        }

        /// <summary>
        /// ModifyParamName is assigned first because the DisplayDbColumn setter reads it when
        /// building ParamName. Display starts as true here.
        /// </summary>
        public ColumnDefinition(int index, string caption, string dbColumn, System.Data.SqlDbType type, string expression = null
            , string viewName = null, EGridListHeaderDataFlag flags = EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignDefault, bool slow = false, bool orderNullLast = false
            , string customClass = null, bool modifyColName = false, int? precision = null)
        {
            ModifyParamName = modifyColName;
            Index = index;
            Caption = caption;
            DisplayDbColumn = dbColumn;
            Type = type;
            Display = true;
            Expression = expression;
            ViewName = viewName;
            Flags = flags;
            Slow = slow;
            OrderNullLast = orderNullLast;
            CustomClass = customClass;
            Precision = precision;
        }

        /// <summary>
        /// Can only be set through the full constructor; the short constructor leaves it false.
        /// </summary>
        private bool ModifyParamName { get; }
        public bool KeyInDefaultSort { get; set; } = true;
        /// <summary>A data column whose value the row's link reads.</summary>
        public bool IsLink { get; set; }

        /// <summary>
        /// Builds a column with no caption, type or view that is fetched but not displayed. Its
        /// ParamName is the plain column name plus "Param", so "Amount" gives "AmountParam".
        /// </summary>
        public ColumnDefinition(int index, string dbColumn, string expression = null, bool slow = false, bool orderNullLast = false)
        {
            Index = index;
            DisplayDbColumn = dbColumn;
            Display = false;
            Expression = expression;
            Slow = slow;
            OrderNullLast = orderNullLast;
        }

        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public string ExpressionOrColumn
        {
            get
            {
                return string.IsNullOrEmpty(Expression) ? EscapedDisplayDbColumn : Expression;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public string NameForFilter { get; set; }

        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public string EscapedDisplayDbColumn 
        {
            get
            {
                return NameForFilter ?? SelectCallbackResponse.EscapeColumnName(DisplayDbColumn);
            }
        }

        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public string ParamName
        {
            get { return _ParamName; }
            private set 
            {
                var tempParamName = value;
                if(ModifyParamName)
                {
                    tempParamName += DisplayDbColumn.GetHashCode().ToString();
                    tempParamName = StringLib.PascalCase(StringLib.StripDiacritics(tempParamName));
                    tempParamName = Regex.Replace(tempParamName, "[^A-Za-z0-9]", "_");
                }
                _ParamName = tempParamName + "Param";
            }
        }

        /// <summary>
        /// Writes only the column index, with Visible and Width set to 0; no caption, view or flags
        /// are stored.
        /// </summary>
        public XmlElement Save(XmlDocument doc)
        {
            XmlElement configCol = doc.CreateElement("Column");
            configCol.Attributes.Append(WebGrid.CreateAttribute(doc, "ColumnId", Index.ToString()));
            configCol.Attributes.Append(WebGrid.CreateAttribute(doc, "Visible", "0"));
            configCol.Attributes.Append(WebGrid.CreateAttribute(doc, "Width", "0"));

            return configCol;
        }

        /// <summary>
        /// Maps the SQL type for database parameters; unlisted types, including BigInt and TinyInt,
        /// map to String.
        /// </summary>
        public System.Data.DbType DbType
        {
            get
            {
                switch (this.Type)
                {
                    case (System.Data.SqlDbType.NText):
                    case (System.Data.SqlDbType.NVarChar):                    
                    case (System.Data.SqlDbType.Text):
                    case (System.Data.SqlDbType.VarChar):
                        return System.Data.DbType.String;
                    case (System.Data.SqlDbType.Int):
                        return System.Data.DbType.Int32;
                    case (System.Data.SqlDbType.Float):
                        return System.Data.DbType.Double;
                    case (System.Data.SqlDbType.DateTime):
                    case (System.Data.SqlDbType.DateTime2):
                        return System.Data.DbType.DateTime;
                    case (System.Data.SqlDbType.Date):
                        return System.Data.DbType.Date;
                    case (System.Data.SqlDbType.Bit):
                        return System.Data.DbType.Boolean;
                    default:
                        return System.Data.DbType.String;
                }
            }
        }

        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public string OrderBy { 
            get
            {
                return _orderBy == null ? EscapedDisplayDbColumn : _orderBy;
            }
            set
            {
                this._orderBy = value;
            }
        }
    }
}
