/*
 * Builds, loads and saves the set of extra ticket columns that a form shows for one ticket and
 * service. Settings come either from view data through Configure or from posted form fields
 * through FetchFromRequest, and both paths end in RefreshColumns. RefreshColumns turns
 * "table.column" names into the Values list, keeps only allowed tables, columns and types, and
 * fills each entry from the database and, for a post, from the request. UpdateColumns then writes
 * each value back, logs changes, renumbers solver order and queues change notifications. The
 * SectionId and TicketId setters query the database and can throw, so the order in which they are
 * assigned matters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using Mimerex.API.Common.Model;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Custom;
using Mimerex.WebApp.Infrastructure.Data;
using static Mimerex.WebApp.Infrastructure.Data.DelayedNotification;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Mvc.ViewFeatures.Buffers;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using ColumnValue = Mimerex.WebApp.Models.Database.ColumnValue;

namespace Mimerex.WebApp.Models
{
	public class ColumnsControl
	{
		/// <summary>
		/// Display text is the node name looked up for the integer Value, or an empty string while
		/// Value is null.
		/// </summary>
		public class DeviceColumnValue : ColumnValue
		{
			private IObjectService nodeService = new Mimerex.WebApp.Service.AM.ObjectService();
			public string stringValue
			{
				get
				{
					if (Value != null)
					{
						return nodeService.GetNodeName((int)Value);
					}

					return "";
				}
			}
		}

		/// <summary>
		/// Display text is the account name that tAccount.GetName returns for the integer Value, or
		/// an empty string while Value is null.
		/// </summary>
		public class TicketRelatedAccountColumnValue : ColumnValue
		{
			public string stringValue
			{
				get
				{
					if (Value != null)
					{
						return tAccount.GetName((int)Value);
					}

					return "";
				}
			}
		}

		/// <summary>
		/// Positions of the table name and of its ticket id column inside each pair of
		/// AllowedTables and AllowedPartTables.
		/// </summary>
		private const int TABLEINDEX = 0;
		private const int KEYFIELDINDEX = 1;		

        /// <summary>
        /// FilterColumn rejects any exact "table.column" listed here; with the array empty, it
        /// rejects nothing on this check.
        /// </summary>
        protected static string[] filterSystemColIfIncludeServiceColumns = new string[] { };
        /// <summary>
        /// Tables whose columns are all allowed, each paired with the column that holds the ticket
        /// id; LoadValue and UpdateColumns put that second entry in their WHERE clause.
        /// </summary>
        public static string[][] AllowedTables = new string[][]
        {
            new string[]{  "tHdTicketCust", "liHdTicketId" }
        };
        /// <summary>
        /// Tables allowed only in part: CheckTableColumn accepts a column of tHdTicket only if
        /// AllowedColumnstHdTicket names it.
        /// </summary>
        public static string[][] AllowedPartTables = new string[][]
        {
            new string[]{  "tHdTicket", "iHdTicketId" }
        };

        public static string[] AllowedColumnstHdTicket = new string[]
        { 
                "mHdTicketNotice", 
                "sHdTicketGroup", 
                "sHdTicketDeviceCode", 
                "dHdTicketDeadline", 
                "iHdTicketSolverOrder", 
                "Impact",
                "Urgency",
                "FeedbackGeneral",
                "FeedbackSolveSpeed",
                "FeedbackProfessionality",
                "FeedbackExpertise",
                "FeedbackComment",
                "RelatedAccountId"
        };

        /// <summary>
        /// Matched case-insensitively against the column name in RefreshColumns to choose which
        /// ColumnValue subclass is created.
        /// </summary>
        public static string[] SpecialTreatmentColumns = new string[]
        {
                "sHdTicketGroup",
                "Impact",
                "Urgency",
				"RelatedAccountId"
        };


        /// <summary>
        /// Compared case-insensitively with the SqlDbType name, so SqlDbType.NVarChar matches
        /// "nvarchar"; an allowed column of any other type makes CheckTableColumn throw.
        /// </summary>
        public string[] SupportedColumnTypes = new string[]
        {
            "bit",
            "int",
            "float",
            "datetime",
            "date",
            "nvarchar",            
        };

		public ColumnControlMode Mode { get; set; }

		public string ValidatorMessage { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Null means never set and 0 means explicitly cleared; Configure takes a section from view
		/// data only while this is null.
		/// </summary>
		private int? _sectionId;
		private string _sectionName = null;
		private int? _ticketId = null;

		private List<string> _showColumns = new List<string>();
		private List<string> _requiredColumns = new List<string>();
		private List<string> _ignoreColumns = new List<string>();

		private bool? _filterColumnsBySection = null;
		private bool? _includeServiceColumns = null;
		private bool? _includeRequiredColumns = null;

		/// <summary>
		/// Comma-separated "table.column" list posted as ".Showed"; while it is non-null,
		/// RefreshColumns uses it in place of the configured lists.
		/// </summary>
		private string _forcedShowed;
		private string _forceRequired;

		/// <summary>
		/// The getter yields 0 while unset. Assigning a positive id checks read rights and then
		/// replaces SectionId with the ticket's own section; zero or negative ids are only stored.
		/// </summary>
		public int TicketId
		{
			get
			{
				if (_ticketId.HasValue) return _ticketId.Value;
				else return 0;
			}
			set
			{
				// Stored before CheckRights runs, because CheckRights reads TicketId to decide
				// whether a check is needed.
				_ticketId = value;
				if (value > 0)
				{
					CheckRights();
					var section = tHdTicket.GetSection(_ticketId.Value);
					if (section == null) throw new Exception($"Service for ticket ID {_ticketId.Value} not found");
					SectionId = section.iHdSectionId;
				}
			}
		}
		/// <summary>
		/// The getter yields -1 when never set and 0 when cleared. The setter clears on values of
		/// zero or less; otherwise it loads the section and throws if the section is missing or has
		/// a removal date.
		/// </summary>
		public int SectionId
		{
			get
			{
				if (_sectionId.HasValue)
					return _sectionId.Value;
				else return -1;
			}
			set
			{
				if (value <= 0)
				{
					_sectionId = 0;
					_sectionName = "";
				}
				else
				{
					using (ScopeInfo ch = ConnectionScope.Get())
					{
						var section = ch.Connection.Get<tHdSection>(value, ch.Transaction);
						if (section == null || section.dHdSectionRemoved != null)
						{
							throw new Exception("Service ID " + value + " not found");
						}
						else
						{
							_sectionId = value;
							_sectionName = section.sHdSection;
						}
					}
				}
			}
		}
		/// <summary>
		/// The setter resolves the section by name: an empty name clears both fields and an unknown
		/// name throws.
		/// </summary>
		public string SectionName
		{
			get
			{
				if (_sectionName == null)
					return "";
				else
					return _sectionName;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					_sectionId = 0;
					_sectionName = "";
				}
				else
				{
					tHdSection sect = tHdSection.GetByName(value);
					if (sect != null)
					{
						_sectionId = sect.iHdSectionId;
						_sectionName = value;
					}
					else
					{
						throw new Exception("Service " + value + " not found");
					}
				}
			}
		}

		/// <summary>
		/// The getter joins with commas; the setter splits without trimming, and RefreshColumns
		/// trims each entry, so "tHdTicket.Impact, tHdTicketCust.X" gives two usable names.
		/// </summary>
		public string ShowColumns
		{
			get
			{
				return _showColumns.Reduce<string>(",", (string s) => s);
			}
			set
			{
				_showColumns.Clear();
				if (string.IsNullOrEmpty(value)) return;
				_showColumns.AddRange(value.Split(','));
			}
		}
		public string RequiredColumns
		{
			get
			{
				return _requiredColumns.Reduce<string>(",", (string s) => s);
			}
			set
			{
				_requiredColumns.Clear();
				if (string.IsNullOrEmpty(value)) return;
				var cols = value.Split(',');
				_requiredColumns.AddRange(cols);
			}
		}

		public string IgnoreColumns
		{
			get
			{
				return _ignoreColumns.Reduce<string>(",", (string s) => s);
			}
			set
			{
				_ignoreColumns.Clear();
				if (string.IsNullOrEmpty(value)) return;
				_ignoreColumns.AddRange(value.Split(','));
			}
		}


		/// <summary>
		/// False unless explicitly set to true; FilterColumn then hides columns that the section's
		/// ticket type does not have.
		/// </summary>
		public bool FilterColumnsBySection
		{
			get
			{
				return _filterColumnsBySection.HasValue && _filterColumnsBySection.Value == true;
			}
			set
			{
				if (!_filterColumnsBySection.HasValue
					|| _filterColumnsBySection.Value != value)
				{
					_filterColumnsBySection = value;
				}
			}
		}

		/// <summary>
		/// Kept nullable so that Configure copies the view-data value only while nothing has been
		/// assigned here.
		/// </summary>
		public bool IncludeServiceColumns
		{
			get
			{
				return _includeServiceColumns.HasValue && _includeServiceColumns.Value == true;
			}
			set
			{
				if (!_includeServiceColumns.HasValue
					|| _includeServiceColumns != value)
				{
					_includeServiceColumns = value;
				}
			}
		}

		public bool IncludeRequiredColumns
		{
			get
			{
				return _includeRequiredColumns.HasValue && _includeRequiredColumns.Value == true;
			}
			set
			{
				if (!_includeRequiredColumns.HasValue
					|| _includeRequiredColumns != value)
				{
					_includeRequiredColumns = value;
				}
			}
		}

		public string CssClass { get; set; }


		private HttpContext _httpContext;
		private string _requestPrefix;

		/// <summary>
		/// Null until RefreshColumns runs; LoadColumns does nothing while it is null.
		/// </summary>
		public List<ColumnValue> Values { get; private set; }

		public bool ShouldCheckRights { get; set; }

		/// <summary>
		/// Rebuilds Values from scratch: picks the shown and required "table.column" names, makes
		/// one ColumnValue per name, drops those CheckTableColumn rejects, then loads stored ticket
		/// values and, when loadFromRequest is set and a request prefix and context exist, replaces
		/// them with posted values.
		/// </summary>
		private void RefreshColumns(bool loadFromRequest, ModelStateDictionary state = null)
		{
			Values = null;

			IEnumerable<string> showTableColumns = null;
			IEnumerable<string> allRequiredColumns = null;

			// Showed/Required sent with the form replace the whole column selection, but posted
			// fields pass the same column filter. Required must be posted too, or the Split below throws.
			if(_forcedShowed==null)
			{
				showTableColumns = _showColumns.Select(col => col.Trim());

				// The section's ticket type, which FilterColumn uses when FilterColumnsBySection
				// is on.
				var process = tHdSection.GetType(SectionId);


				if (IncludeServiceColumns && SectionId > 0)
				{
					// Union drops duplicates, so a column that is both configured and part of the
					// service appears once.
					showTableColumns = showTableColumns.Union(GetServiceColumns(SectionId));
				}

				if (IncludeRequiredColumns && SectionId > 0)
				{
					var requiredColumns = GetServiceRequiredColumns(SectionId);
					showTableColumns = showTableColumns.Union(requiredColumns);
				}

				allRequiredColumns = _requiredColumns.Select(col => col.Trim());
				// Whenever a section is set, its required columns count as required even if
				// IncludeRequiredColumns is off; they are shown only if they are also in the show
				// list.
				if (SectionId > 0)
				{
					allRequiredColumns = allRequiredColumns.Union(GetServiceRequiredColumns(SectionId));
				}

				// The filter runs after the unions, so ignored or unknown names coming from the
				// service lists are removed too.
				showTableColumns = showTableColumns.Where(col => FilterColumn(col, process));
			}
			else
			{
				var forcedProcess = tHdSection.GetType(SectionId);
				showTableColumns=_forcedShowed.Split(',').Where(col => FilterColumn(col, forcedProcess));
				allRequiredColumns = _forceRequired.Split(',');
			}
			// For each name, a column that uses list values (bUseColumnValue) becomes
			// ColumnValueWithCustom, starting at 0 for int columns and at "" otherwise; other
			// columns become a plain ColumnValue unless they are in SpecialTreatmentColumns.
			Values = showTableColumns.Select(delegate (string colTableAndName)
			{
				tColumn col = GetColumn(colTableAndName);

				if (col == null) throw new CustomHttpException(HttpStatusCode.InternalServerError, string.Format("Invalid column {0}", colTableAndName));

				if (col.bUseColumnValue)
				{

					return new ColumnValueWithCustom
					{
						Column = col,
						Required = allRequiredColumns.Any(req => req == colTableAndName),
						Value = ((col.DbType == SqlDbType.Int) ? 0 : (dynamic)"")
					};
				}
				else
				{					
					var specialColumn = SpecialTreatmentColumns.FirstOrDefault(s => s.Equals(col.sColumn, StringComparison.CurrentCultureIgnoreCase));
					if (specialColumn == null)
					{
						return new ColumnValue
						{
							Column = col,
							Required = allRequiredColumns.Any(req => req == colTableAndName),
							Value = ""
						};
					}
					else
					{
						if (specialColumn.Equals("Objects", StringComparison.CurrentCultureIgnoreCase))
						{
							return new DeviceColumnValue
							{
								Column = col,
								Required = allRequiredColumns.Any(req => req == colTableAndName),
								Value = ""
							};
						}
						else
						{
							if (specialColumn.Equals("sHdTicketGroup", StringComparison.CurrentCultureIgnoreCase))
							{
								return new ColumnValue
								{
									Column = col,
									Required = allRequiredColumns.Any(req => req == colTableAndName),
									Value = ""
								};
							}
							else
							{
								if (specialColumn.Equals("RelatedAccountId", StringComparison.CurrentCultureIgnoreCase))
								{
									// Starts at the int 0 because TicketRelatedAccountColumnValue
									// casts Value to int.
									return new TicketRelatedAccountColumnValue
									{
										Column = col,
										Required = allRequiredColumns.Any(req => req == colTableAndName),
										Value = 0
									};
								}
							}
						}
					}
				}

				// Null results are removed by the following Where, because CheckTableColumn
				// returns false for null.
				return null;
			}).Where(cv => CheckTableColumn(cv)).ToList();

			// Keeps a connection scope open across all the per-value loads below.
			using (ConnectionScope.Get())
			{
				Values.Map(delegate (ColumnValue cv)
				{
					// The stored value is loaded first, so that a posted value overrides it.
					LoadValue(cv, TicketId);
					if (loadFromRequest && _requestPrefix != null && _httpContext != null)
					{
						var value = cv.FetchValue(_httpContext, _requestPrefix, state);
						cv.Value = value;
						// A missing posted Impact or Urgency falls back to the ticket defaults.
						if (cv.Value is null)
						{
							if (cv.Column.sColumn.Equals("Impact", StringComparison.CurrentCultureIgnoreCase))
							{
								cv.Value = tHdTicket.DefaultImpact.iColumnValueId;
							}
							else if (cv.Column.sColumn.Equals("Urgency", StringComparison.CurrentCultureIgnoreCase))
							{
								cv.Value = tHdTicket.DefaultUrgency.iColumnValueId;
							}
						}

						// FetchValue signals a parse failure by returning an Exception; its
						// message goes to OriginalValue and Value becomes null, so CheckRequired
						// treats the field as empty.
						if (cv.Value is Exception)
						{
							cv.OriginalValue = ((Exception)value).Message;
							cv.Value = null;
						}

					}
					return true;
				});
			}
		}

		public void LoadColumns()
		{
			LoadColumns(TicketId);
		}
		/// <summary>
		/// Reloads the stored values of the current Values for the given ticket without rebuilding
		/// the column list.
		/// </summary>
		public void LoadColumns(int ticketId)
		{
			if (Values == null) return;
			Values.Map(delegate (ColumnValue cv)
			{
				LoadValue(cv, ticketId);
				return true;
			});
		}
		private void LoadValue(ColumnValue cv, int ticketId)
		{
			// With no ticket yet, the value keeps its initial empty value or its posted value.
			if (ticketId <= 0) return;

			var ticketIdCol = AllowedPartTables.Where(s => s[0].Equals(cv.Column.sTable, StringComparison.CurrentCultureIgnoreCase))
				.Union(AllowedTables.Where(s => s[0].Equals(cv.Column.sTable, StringComparison.CurrentCultureIgnoreCase)))
				.Select(s => s[1]).FirstOrDefault();

			using (var db = ConnectionScope.Get())
			{
				var cols = db.Connection.Query<dynamic>($@"select [{cv.Column.sTable}].[{cv.Column.sColumn}] value from [{cv.Column.sTable}] where [{cv.Column.sTable}].[{ticketIdCol}]=@id"
				, new { id = ticketId }, db.Transaction);
				var col = cols.FirstOrDefault();
				if (col != null && col.value != null)
				{
					cv.Value = col.value;
				}
				// A feedback control shows the three rating columns as star counts instead of
				// value ids.
				if (Name == "FeedbackColumnsControl")
				{
					if (cv.Column.sColumn == "FeedbackSolveSpeed" || cv.Column.sColumn == "FeedbackExpertise" || cv.Column.sColumn == "FeedbackProfessionality")
						mapColumnToStars(cv);
				}
			}
		}
		/// <summary>
		/// Splits "table.column" on the dot and looks the column up by column name and then table
		/// name; a name with no dot throws an index error here.
		/// </summary>
		tColumn GetColumn(string tableColumn)
		{
			var tc = tableColumn.Split('.');
			var col = tColumn.GetByTableName(tc[1], tc[0]);
			return col;
		}

		/// <summary>
		/// Any exception, including one from a name without a dot, makes the column hidden rather
		/// than failing the page.
		/// </summary>
		bool FilterColumn(string tableColumn, TicketType process)
		{
			try
			{
				var tc = tableColumn.Split('.');
				if (filterSystemColIfIncludeServiceColumns.Any(filtered => filtered == tableColumn)) return false;
				int colID = tColumn.GetId(tc[1], tc[0]);
				if (colID <= 0) return false;
				// Hides a column the section's ticket type lacks only when section filtering is on
				// and a section is set.
				if (FilterColumnsBySection && SectionId > 0 && !process.HaveColumn(tc[0], tc[1], false)) return false;
				// Ignore entries are trimmed and then compared with exact case.
				return !_ignoreColumns.Any(ignored => ignored.Trim() == tableColumn);
			}
			catch (Exception) { return false; }
		}

		/// <summary>
		/// Lists every column of the section's ticket type as "table.column", or an empty list when
		/// the type has none.
		/// </summary>
		private IEnumerable<string> GetServiceColumns(int sectionId)
		{
			if (sectionId <= 0) return new List<string>();
			var process = tHdSection.GetType(sectionId);
			var cols = process.Columns();
			if (cols == null)
			{
				cols = new List<tColumn>();
			}
			return cols.Select(col => col.sTable + "." + col.sColumn);
		}

		/// <summary>
		/// Required columns are those the ticket type requires for the Create behavior.
		/// </summary>
		private IEnumerable<string> GetServiceRequiredColumns(int sectionId)
		{
			if (sectionId <= 0) return new List<string>();
			var process = tHdSection.GetType(sectionId);
			var cols = process.RequiredColumns(API.Common.Model.Database.TicketStateBehavior.BehaviorId.Create);
			if (cols == null) return new List<string>();
			return cols.Select(col => col.sTable + "." + col.sColumn);
		}

		/// <summary>
		/// Adds the section's columns to the raw lists; to take effect, this has to happen before
		/// RefreshColumns runs. With onlyRequired, the required columns are both shown and marked
		/// required.
		/// </summary>
		public void AppendColumns(int sectionId, bool onlyRequired)
		{
			if (sectionId <= 0) return;
			if (onlyRequired)
			{
				var reqColumns = GetServiceRequiredColumns(sectionId);
				_showColumns.AddRange(reqColumns);
				_requiredColumns.AddRange(reqColumns);
			}
			else
			{
				_showColumns.AddRange(GetServiceColumns(sectionId));
			}

		}

		/// <summary>
		/// Applies view-data settings, each only where nothing has been set yet, and then builds
		/// Values without reading the request. The casts throw if view data holds a value of
		/// another type.
		/// </summary>
		public void Configure(ViewDataDictionary viewData, ColumnControlMode mode)
		{
			Mode = mode;

			CheckRights();

			// Once FetchFromRequest has handled a post, the posted settings and values are kept as
			// they are.
			if (_requestPrefix != null) return;


			if (viewData.ContainsKey("ShowColumns"))
			{
				if (!string.IsNullOrEmpty((string)viewData["ShowColumns"]))
				{
					// View-data columns are placed before the columns already configured.
					var cols = ((string)viewData["ShowColumns"]).Split(',').ToList();
					cols.AddRange(_showColumns);
					_showColumns = cols;
				}
			}

			if (viewData.ContainsKey("RequiredColumns"))
			{
				if (!string.IsNullOrEmpty((string)viewData["RequiredColumns"]))
				{
					_requiredColumns.AddRange(((string)viewData["RequiredColumns"]).Split(','));
				}
			}

			if (!_sectionId.HasValue)
			{
				if (viewData.ContainsKey("SectionId"))
				{
					if ((int)viewData["SectionId"] > 0)
					{
						SectionId = (int)viewData["SectionId"];
					}
				}
			}

			// SectionName is consulted only if SectionId left the section unset.
			if (!_sectionId.HasValue)
			{
				if (viewData.ContainsKey("SectionName"))
				{
					if (!string.IsNullOrEmpty((string)viewData["SectionName"]))
					{
						SectionName = (string)viewData["SectionName"];
					}
				}
			}

			// Runs after the section steps, and a positive ticket id then replaces the section
			// with the ticket's own section.
			if ((_ticketId == null || TicketId <= 0))
			{
				if (viewData.ContainsKey("TicketId"))
				{
					if ((int)viewData["TicketId"] > 0)
					{
						TicketId = (int)viewData["TicketId"];
					}
				}
			}

			if (string.IsNullOrEmpty(ValidatorMessage))
			{
				if (viewData.ContainsKey("ValidatorMessage"))
				{
					if (!string.IsNullOrEmpty((string)viewData["ValidatorMessage"]))
					{
						ValidatorMessage = (string)viewData["ValidatorMessage"];
					}
				}
			}

			if (viewData.ContainsKey("CssClass"))
			{
				CssClass = (string)viewData["CssClass"];
			}

			if (viewData.ContainsKey("IgnoreColumns"))
			{
				if (!string.IsNullOrEmpty((string)viewData["IgnoreColumns"]))
				{
					_ignoreColumns.AddRange(((string)viewData["IgnoreColumns"]).Split(','));
				}
			}

			if (!_includeServiceColumns.HasValue)
			{
				if (viewData.ContainsKey("IncludeServiceColumns"))
				{
					_includeServiceColumns = (bool)viewData["IncludeServiceColumns"];
				}
			}

			if (!_includeRequiredColumns.HasValue)
			{
				if (viewData.ContainsKey("IncludeRequiredColumns"))
				{
					_includeRequiredColumns = (bool)viewData["IncludeRequiredColumns"];
				}
			}

			RefreshColumns(false);
		}

		public void UpdateColumns(bool logChange = true)
		{
			UpdateColumns(TicketId, logChange);
		}

		/// <summary>
		/// Splits Values by exact table name into one model for tHdTicket and one for
		/// tHdTicketCust, both keyed by TicketId; Values must already be built.
		/// </summary>
		public IEnumerable<CustomColumnsModel> ToApiCustomColumns()
		{
			return new List<CustomColumnsModel>{
				new CustomColumnsModel
				{
					EntityId = TicketId,
					CustomTableName = "tHdTicket",
					ColumnValues = Values.Where(cv=>cv.Column.sTable=="tHdTicket").Select(v=>new API.Common.Model.ColumnValue{ ColumnName = v.Column.sColumn, Value = v.Value })
				},
				new CustomColumnsModel
				{
					EntityId = TicketId,
					CustomTableName="tHdTicketCust",
					ColumnValues = Values.Where(cv=>cv.Column.sTable=="tHdTicketCust").Select(v=>new API.Common.Model.ColumnValue{ ColumnName = v.Column.sColumn, Value = v.Value })
				}
			};
		}

		/// <summary>
		/// Builds Values if needed, does nothing in View mode, and rejects ticket ids of zero or
		/// less. It records changed fields before writing, then for each value reads the stored
		/// value, logs a difference, updates the row and adjusts solver order, and finally queues
		/// the change notification.
		/// </summary>
		public void UpdateColumns(int ticketId, bool logChange = true)
		{
			if (Values == null)
				RefreshColumns(false);
			if (Mode == ColumnControlMode.View)
				return;
			if (ticketId <= 0)
				throw new ArgumentException(null, "ticketId");
			List<string> CustomAutoActionProperties = new List<string>();
			using (ScopeInfo ch = ConnectionScope.Get())
			{
				// Runs before the update loop because it compares posted values with the rows as
				// they are still stored.
				TicketAutoActionCheckForTable(ticketId, CustomAutoActionProperties, "tHdTicket", "iHdTicketId");
				TicketAutoActionCheckForTable(ticketId, CustomAutoActionProperties, "tHdTicketCust", "liHdTicketId");
				foreach (ColumnValue v in Values)
				{
					if (Name == "FeedbackColumnsControl")
					{
						if (v.Column.sColumn == "FeedbackSolveSpeed" || v.Column.sColumn == "FeedbackExpertise" || v.Column.sColumn == "FeedbackProfessionality")
							mapColumnFromStars(v);
					}
					var ticketIdCol = AllowedPartTables.Where(s => s[0].Equals(v.Column.sTable, StringComparison.CurrentCultureIgnoreCase))
					.Union(AllowedTables.Where(s => s[0].Equals(v.Column.sTable, StringComparison.CurrentCultureIgnoreCase)))
					.Select(s => s[1]).FirstOrDefault();
					dynamic origValue = ch.Connection.Query<dynamic>($@"select [{v.Column.sTable}].[{v.Column.sColumn}] origValue from [{v.Column.sTable}] where [{v.Column.sTable}].[{ticketIdCol}]=@id"
						, new
						{
							id = ticketId
						}, ch.Transaction).FirstOrDefault();
					dynamic origVal = null;
					if (origValue != null)
					{
						origVal = origValue.origValue;
					}
					if (logChange && !object.Equals(origVal, v.Value))
					{
						int perId = PersonPrincipal.CurrentPersonId;
						// Without a signed-in person (id 0), the change is attributed to the host
						// id.
						if (perId == 0) perId = HostModel.GetHostId();
						API.SD.Ticket.NewTicketChange(ticketId, perId, "", "", origVal, v.Value, v.Column.iColumnId);
						perId = 0;
					}
					DynamicParameters obj = new DynamicParameters();
					// The parameter type comes from the column's SqlDbType, so null and date
					// values bind with the correct DbType.
					obj.Add("value", v.Value, tColumn.ConvertSqlDbTypeToDbType(v.Column.DbType));
					obj.Add("id", ticketId, DbType.Int32);
					int updated = ch.Connection.Execute($@"
                        update [{v.Column.sTable}] set [{v.Column.sColumn}]=@value where [{ticketIdCol}]=@id", obj, ch.Transaction);
					// Zero updated rows means the table has no row for this ticket id, and the
					// exception aborts the save.
					if (updated == 0)
					{
						throw new Exception("No value updated! Probably nonexisting ticket id \"" + ticketId + "\".");
					}
					//if column is iHdTicketSolverOrder and is different from origValue
					if (v.Column.sColumn.Equals("iHdTicketSolverOrder", StringComparison.CurrentCultureIgnoreCase)
						&& v.Column.sTable.Equals("tHdTicket", StringComparison.CurrentCultureIgnoreCase)
						&& v.Value != null
						&& !object.Equals(origVal, v.Value))
					{
						// Makes room in the solver's queue. If ticket A is set to order 2 and
						// another ticket of the same solver already has 2, then every other ticket
						// of that solver with order 2 or more moves up by one (2→3, 3→4); if no
						// other ticket has 2, nothing moves.
						ch.Connection.Execute(@"
						UPDATE tHdTicket
						SET iHdTicketSolverOrder = iHdTicketSolverOrder+1
						WHERE iHdTicketSolverOrder >= @iHdTicketSolverOrder
						AND iHdTicketId <> @iHdTicketId
						AND liHdTicketSolverPersonId = (SELECT liHdTicketSolverPersonId FROM tHdTicket WHERE iHdTicketId = @iHdTicketId)
						AND EXISTS(SELECT * FROM tHdTicket WHERE liHdTicketSolverPersonId = (SELECT liHdTicketSolverPersonId FROM tHdTicket WHERE iHdTicketId = @iHdTicketId) AND iHdTicketSolverOrder = @iHdTicketSolverOrder AND iHdTicketId <> @iHdTicketId)",
							new
							{
								iHdTicketId = ticketId,
								iHdTicketSolverOrder = v.Value != null ? (int)v.Value : 0
							}, ch.Transaction);
					}
				}
				int revisionPersId = PersonPrincipal.CurrentPersonId;
				if (revisionPersId == 0) revisionPersId = HostModel.GetHostId();
				
				// The queued action passes the changed-field list to custom apps, webhooks and the
				// assistant, keyed to this ticket and person.
				ch.AddNotification(new Notification(() =>
				{
					CustomAutoAction customAutoAction = new CustomAutoAction(ticketId, revisionPersId);
					customAutoAction.AddProperty(CustomAutoActionProperties);
					customAutoAction.CallCustomApps(CustomAutoAction.Service.OnTicketChange);

					API.Common.Webhook.WhenRequestFieldChanged(ticketId, revisionPersId, CustomAutoActionProperties);

					Mimerex.API.AI.Assistant.UpdateTicketOnChange(ticketId, customAutoAction.GetProperties());
				}));
				ch.Notification.Send();
			}
		}

		/// <summary>
		/// Reads the ticket's row from one table and adds "table.column" for each value of that
		/// table that differs from it: posted null against stored non-null, or a non-null value
		/// whose Equals fails against the stored value (a stored DBNull counts as different). A
		/// column missing from the row makes GetOrdinal throw.
		/// </summary>
		protected void TicketAutoActionCheckForTable(int ticketId, List<string> CustomAutoActionProperties, string tableName, string idColumnName)
		{
			using (ScopeInfo ch = ConnectionScope.Get())
			{
				using SqlCommand cmd = new SqlCommand("select * from " + tableName + " where " + idColumnName + " = @iHdTicketId", ch.LegacyConnection, ch.LegacyTransaction);
				cmd.Parameters.AddWithValue("iHdTicketId", ticketId);
				using SqlDataReader reader = cmd.ExecuteReader();
				if (reader.Read())
				{
					foreach (ColumnValue v in Values.Where(v => tableName.Equals(v.Column.sTable)))
					{
						if (v.Value == null && !reader.IsDBNull(reader.GetOrdinal(v.Column.sColumn)))
						{
							CustomAutoActionProperties.Add(v.Column.sTable + "." + v.Column.sColumn);
						}
						if (v.Value != null && !v.Value.Equals(reader[v.Column.sColumn]))
						{
							CustomAutoActionProperties.Add(v.Column.sTable + "." + v.Column.sColumn);
						}
					}
				}
			}
		}

        /// <summary>
        /// Accepts tHdTicket columns named in AllowedColumnstHdTicket and any column of an
        /// AllowedTables table. For example, tHdTicket.mHdTicketNotice passes while other tHdTicket
        /// columns return false. An accepted column of an unsupported type throws instead of being
        /// dropped.
        /// </summary>
        public bool CheckTableColumn(ColumnValue cv)
        {
            if (cv == null) return false;
            bool ok = false;
            if (AllowedPartTables.Any(s => s[0].Equals(cv.Column.sTable, StringComparison.CurrentCultureIgnoreCase))
            && cv.Column.sTable.Equals("tHdTicket", StringComparison.CurrentCultureIgnoreCase)
            && AllowedColumnstHdTicket.Any(s => s.Equals(cv.Column.sColumn, StringComparison.CurrentCultureIgnoreCase)))
            {
                ok = true;
            }
            if (!ok && AllowedTables.Any(s => s[0].Equals(cv.Column.sTable, StringComparison.CurrentCultureIgnoreCase)))
            {
                ok = true;
            }

            if (ok)
            {
                if (!SupportedColumnTypes.Contains(cv.Column.DbType.ToString(), StringComparer.CurrentCultureIgnoreCase))
                    throw new Exception("Unsupported data type " + cv.Column.DbType.ToString() + " for column " + cv.Column.sColumn + " in table " + cv.Column.sTable + "!");
            }
            return ok;
        }

        /// <summary>
        /// When rights checking is on and a ticket is set, a person without read access gets a 403
        /// carrying the localized denial text.
        /// </summary>
        protected void CheckRights()
        {
            if (!ShouldCheckRights) return;

            if (TicketId > 0)
            {
                var canRead = Mimerex.WebApp.Models.Database.tHdTicket.CanRead(TicketId, PersonPrincipal.CurrentPersonId);
                if (!canRead)
                {
                    throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDeniedText, TicketId));
                }
            }
        }

		/// <summary>
		/// ShouldCheckRights is still false while TicketId and SectionId are assigned here, so
		/// those setters skip the rights check; a non-numeric "sectionId" parameter makes int.Parse
		/// throw.
		/// </summary>
		public ColumnsControl(string name, HttpContext httpContext)
		{
			Mode = ColumnControlMode.Edit;
			// Stores -1, so _ticketId is no longer null; Configure still replaces it, because it
			// also tests TicketId <= 0.
			TicketId = -1;
			Values = null;
			Name = name;
			_httpContext = httpContext;
			_requestPrefix = null;

			if (httpContext != null)
				if (httpContext.GetParam("sectionId") is not null)
					SectionId = int.Parse(httpContext.GetParam("sectionId"));
			ShouldCheckRights = true;
		}

		/// <summary>
		/// Column names (sColumn only, with no table) whose required state CheckRequired enforces.
		/// </summary>
		private IEnumerable<string> VisibleFields=new string[] {};
		/// <summary>
		/// Picks the request key by finding SectionId under one of three naming forms, taking the
		/// first match. For Name "C", it tries "C.SectionId", then "[C].SectionId", then the
		/// DynamicModel prefix followed by "[C].SectionId".
		/// </summary>
		public void FetchFromRequest(ModelStateDictionary state,
			IEnumerable<string> visibleFields)
		{
			if (_httpContext == null) return;
			VisibleFields = visibleFields;
			string key = Name;

			if (_httpContext.GetParam($"{Name}.SectionId") is not null)
				key = Name;
			else if (_httpContext.GetParam($"[{Name}].SectionId") is not null)
				key = $"[{Name}]";
			else if (_httpContext.GetParam($"{DynamicModel.ColumnsControlRequestKeyPrefix}[{Name}].SectionId") is not null)
				key = $"{DynamicModel.ColumnsControlRequestKeyPrefix}[{Name}]";
			
			
			FetchFromRequest(key, state);
		}
		/// <summary>
		/// A posted SectionId signals that this control was submitted; without it, no posted
		/// setting is read and the request prefix is cleared.
		/// </summary>
		private void FetchFromRequest(string key, ModelStateDictionary state)
		{
			if (_httpContext == null) return;
			if (_httpContext.GetParam(key + ".SectionId") is not null)
			{
				SectionId = int.Parse(_httpContext.GetParam(key + ".SectionId"));
			}
			else
			{
				key = null;
			}
			if (key != null)
			{
				if (_httpContext.GetParam(key + ".ShouldCheckRights") is not null)
				{
					// The OR means a post can switch rights checking on but never off; for a
					// repeated field, only the first comma-separated value is parsed.
					ShouldCheckRights = bool.Parse(_httpContext.GetParam(key + ".ShouldCheckRights").GetFirstInSplit(',')) || ShouldCheckRights;
				}
				if (_httpContext.GetParam(key + ".TicketId") is not null)
				{
					// Assigned after ShouldCheckRights so that the rights check follows the posted
					// flag; the setter also replaces SectionId with the ticket's section.
					TicketId = int.Parse(_httpContext.GetParam(key + ".TicketId"));
				}

				if (_httpContext.GetParam(key + ".CssClass") is not null)
				{
					CssClass = _httpContext.GetParam(key + ".CssClass");
				}

				if (_httpContext.GetParam(key + ".Showed") is not null)
				{
					_forcedShowed = _httpContext.GetParam(key + ".Showed");
				}

				if (_httpContext.GetParam(key + ".Required") is not null)
				{
					_forceRequired = _httpContext.GetParam(key + ".Required");
				}
				// Set before RefreshColumns because RefreshColumns reads posted values only when a
				// prefix exists; the prefix also makes Configure return early later.
				_requestPrefix = key;
				RefreshColumns(true, state);
			}
			else
				_requestPrefix = null;
		}

		/// <summary>
		/// Turns the posted star count in the hidden field "c-rating-{column}Hidden" into the
		/// column value whose order is 5 minus the stars. For example, 5 stars look up order 0 and
		/// 1 star looks up order 4. An unparsable count, a count of zero or less, or no match
		/// leaves Value unchanged.
		/// </summary>
		private void mapColumnFromStars(ColumnValue col)
		{
			using (ScopeInfo ch = ConnectionScope.Get())
			{
				var starrat = "c-rating-" + col.Column.sColumn + "Hidden";
				if (int.TryParse(_httpContext.Request.Form[starrat], out int star) && star > 0)
				{
					var orders = ch.Connection.Query<int?>(@"select c.iColumnValueId from tColumn t
                                                            join tColumnValue c on t.iColumnId = c.liColumnId
                                                            where t.iColumnId = @id and c.nOrder = @val",
													   new { id = col.Column.iColumnId, val = (5 - star) }, ch.Transaction);
					var order = orders.FirstOrDefault();
					if (order > 0)
					{
						col.Value = order;
					}
				}
			}
		}

		/// <summary>
		/// Looks up the order of the stored value id; if no row matches, Value keeps the id.
		/// </summary>
		private void mapColumnToStars(ColumnValue col)
		{
			using (ScopeInfo ch = ConnectionScope.Get())
			{
				if (col.Value != null)
				{
					var orders = ch.Connection.Query<int?>(@"select c.nOrder from tColumn t
                                                            join tColumnValue c on t.iColumnId = c.liColumnId
                                                            where t.iColumnId = @id and c.iColumnValueId = @val",
														new { id = col.Column.iColumnId, val = (int)col.Value }, ch.Transaction);
					var order = orders.FirstOrDefault();
					if (order.HasValue)
					{
						// The reverse of mapColumnFromStars: order 1 is shown as 4 stars and
						// order 0 as 5 stars.
						col.Value = (5 - order);
					}
				}
			}
		}





		#region Column validation
		/// <summary>
		/// Checks only the posted Required list, skipping names that cannot be resolved, are not in
		/// VisibleFields or have no value entry. The first null value throws a ValidationException
		/// keyed "prefix.column" for list columns and "prefix.column.Value" otherwise, for example
		/// "C.Impact".
		/// </summary>
		internal void CheckRequired()
		{
			if(_forceRequired==null || _forceRequired=="") return;
			_forceRequired.Split(',').Map(tableDotColumn =>
			{
				var col = GetColumn(tableDotColumn);
				if (col == null) return true;
				bool visible=VisibleFields.Any(v => v == col.sColumn);
				if (!visible) return true;
				var cv = Values.FirstOrDefault(c => c.Column.iColumnId == col.iColumnId);
				if (cv == null) return true;
				if (cv.Value == null)
				{
					if (col.bUseColumnValue)
					{
						throw new ValidationException(_requestPrefix + "." + col.sColumn, Localization.FillInThisField);
					}
					else
					{
						throw new ValidationException(_requestPrefix + "." + col.sColumn + ".Value", Localization.FillInThisField);
					}
				}
				return true;
			});

		}

		#endregion
	}
}
