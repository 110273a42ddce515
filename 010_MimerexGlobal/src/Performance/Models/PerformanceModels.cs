/*
 * Models for timing application operations. AppOperation pairs an operation code with whether it
 * is timed on the server and on the client, AppOperationRecord holds one timed run with optional
 * named values, and AppOperations maps each code to its configured AppOperation. OperationType
 * gives every operation a fixed number, and several names are aliases that share one number, so
 * either name yields the same value. A record counts only when IsValid passes, which both queuing
 * and saving check.
 */
using System;
using System.Diagnostics;

namespace Mimerex.Global.Performance.Models
{
    /// <summary>
    /// Describes one kind of operation. GetOperationByType returns the same instance for a code
    /// every time, so changing a settable property on a returned object changes what every later
    /// lookup sees.
    /// </summary>
    [DebuggerDisplay("Type = {Type}, MeasureOnServer = {MeasureOnServer}, MeasureOnClient = {MeasureOnClient}")]
    public class AppOperation
    {
		public OperationType Type { get; set; }
		public bool MeasureOnServer { get; set; }
		public bool MeasureOnClient { get; set; }

		public AppOperation(OperationType type, bool measureOnServer, bool measureOnClient)
		{
			Type = type;
			MeasureOnServer = measureOnServer;
			MeasureOnClient = measureOnClient;
		}

		/// <summary>
		/// Leaves Type at 0 (None) and both flags false; a record built on such an operation fails
		/// IsValid.
		/// </summary>
		public AppOperation()
		{
		}

		/// <summary>
		/// These numbers are written to the database as ints, so changing one makes new rows
		/// disagree with rows already stored. An alias such as CreateTicket equals
		/// SDWA_NewTicketFromCatalog_Send (5), so both names store the same value.
		/// </summary>
		public enum OperationType
		{
			SDWA_GridView_Load = 1,

			SDWA_NewTicket_Load = 2,
			SDWA_NewTicket_Send = 3,
			SDWA_NewTicketFromCatalog_Load = 4,
			SDWA_NewTicketFromCatalog_Send = 5,
			// The portal's name for sending its new-request form.
			CreateTicket = SDWA_NewTicketFromCatalog_Send,
			SDWA_EditTicket_Load = 6,
			SDWA_SectionCatalog_Load = 7,

			SDWA_NewAct_Load = 8,
			SDWA_NewAct_Send = 9,

			SDWA_ResolveTicket_Send = 10,
			SDWA_AssignTicket_Send = 11,

			SDWA_TicketDetailTabRelations_Load = 12,
			SDWA_TicketDetailTabCommunication_Load = 13,
			SDWA_SendMessage_Send = 14,

			/// <summary>
			/// Numbers 15 to 21, 23, 24, 26 and 27 have no name; casting one of them gives an
			/// unnamed OperationType with no entry in AppOperations.
			/// </summary>
			SDWA_TicketDetailTabObjects_Load = 22,

			SDWA_NewTicketFromMail_Send = 25,

			Apps_Run = 28,
			Apps_ClassMethodRun = 29,

			AS_NewTicketFromMail = 30,
			AS_LoadMailToExistingTicket = 31,

			AS_CurentTargetRecalc = 32,
			AS_SlaAlertDisplayRecalc = 33,
			AS_SlaNonsummaryRuleRecalc = 34,
			AS_SlaSummaryRuleRecalc = 35,
			AS_ApprovalExpirationCheck = 36,

			SDWA_TicketsGrid_UnreadCountRefresh = 37,
			SDWA_LoginForms_Send = 38,
			SDWA_LoginIntegrated = 39,
			SDWA_HomePage_Load = 40,
			WA_SuggestField = 41,
			SDWA_AssignTicket_Load = 42,
			SDWA_SelfAssignTicket = 43,

			AS_DbOptimization_Statistics = 44,
			AS_DbOptimization_Indexes = 45,
			AS_DbOptimization_SearchLog = 46,

			// The names the database maintenance and the custom-apps client use for the same
			// operations.
			Maintenance_UpdateStatistics = AS_DbOptimization_Statistics,
			Maintenance_RebuildIndexes = AS_DbOptimization_Indexes,
			Maintenance_DeleteSearchLog = AS_DbOptimization_SearchLog,
			CustomAppsCall = Apps_Run,

			// The background service's next-action precompute; no number above names it.
			ServiceNextActionPrecompute = 47,

			// The names the web app's sign-in, suggest boxes and API calls use: the first three
			// are the operations above; no number above names an API call.
			PersonLogin = SDWA_LoginForms_Send,
			IntegratedWindowsAuthLogin = SDWA_LoginIntegrated,
			SuggestBoxLoad = WA_SuggestField,
			/// <summary>
			/// AppOperations has no entries for 47, 48 or 50. Lookups of
			/// ServiceNextActionPrecompute, ApiCall or ConversationModeDetailParts therefore return
			/// null, while 49 does have an entry.
			/// </summary>
			ApiCall = 48,
			// The web app's first sign-in of a newly registered user; no number above names it.
			OnUserFirstLogin = 49,

			// The names the web app's ticket pages use: zero is no measured operation; the others
			// are the operations above.
			None = 0,
			OpenTicket_Tab_Communication = SDWA_TicketDetailTabCommunication_Load,
			OpenTicket_Tab_Relations = SDWA_TicketDetailTabRelations_Load,
			OpenTicket_Tab_Objects = SDWA_TicketDetailTabObjects_Load,
			UI_RequestResolveSubmit = SDWA_ResolveTicket_Send,
			Email_CreateTicket = SDWA_NewTicketFromMail_Send,
			TakeInSD = SDWA_SelfAssignTicket,
			TicketAssign = SDWA_AssignTicket_Send,
			TicketCreate = SDWA_NewTicket_Send,
			// The ticket detail's communication tab loading its parts; no number above names it.
			ConversationModeDetailParts = 50,

		}		
	}

	/// <summary>
	/// One named value attached to a record. Each typed constructor sets only its own value and
	/// leaves the other two null; the saver writes a null text as an empty string and a null number
	/// as 0.
	/// </summary>
	public class AppOperationData
	{
		public string DataName { get { return _DataName; } set { _DataName = value; } }
		public string TextDataValue { get { return _TextDataValue; } set { _TextDataValue = value; } }
		public int? IntDataValue { get; set; }
		public float? FloatDataValue { get; set; }

		/// <summary>
		/// Private auto-property that DataName reads and writes, holding the name as a backing
		/// field would.
		/// </summary>
		private string _DataName { get; set; }
		private string _TextDataValue;

		public AppOperationData(string dataName, string textDataValue)
		{
			DataName = dataName;
			TextDataValue = textDataValue;
		}
		public AppOperationData(string dataName, int intDataValue)
		{
			DataName = dataName;
			IntDataValue = intDataValue;
		}
		public AppOperationData(string dataName, float floatDataValue)
		{
			DataName = dataName;
			FloatDataValue = floatDataValue;
		}
		public AppOperationData() { }
	}

	/// <summary>
	/// One timed run of an operation, queued by the collector and written on its next save. id
	/// stays null until SaveSingleTenant inserts the row and stores the generated key here.
	/// </summary>
	public class AppOperationRecord
	{
		public long? id { get; set; }
		public AppOperation AppOperation { get; set; }
		public DateTime OperationStart { get; set; }
		public float ServerDurationSeconds { get; set; }
		public float ClientDurationSeconds { get; set; }
		public int UserPersonId { get; set; }
		public AppOperationData[] AppOperationData { get; set; }
		/// <summary>
		/// Chooses the tenant database when multitenancy is on, and the saver drops records with a
		/// null or empty Domain in that mode. Single-tenant saving ignores it.
		/// </summary>
		public string Domain { get; set; }

        public AppOperationRecord(AppOperation appOperation, DateTime operationStart,
			float serverDurationSeconds, float clientDurationSeconds, int userPersonId, AppOperationData[] appOperationData, String domain)
        {
			AppOperation = appOperation;
			OperationStart = operationStart;
			ServerDurationSeconds = serverDurationSeconds;
			ClientDurationSeconds = clientDurationSeconds;
			UserPersonId = userPersonId;
			AppOperationData = appOperationData;
            Domain = domain;
		}

		public AppOperationRecord() { }

		/// <summary>
		/// The checks run in order and the first failure returns false. For example, type
		/// SDWA_GridView_Load (1) with a start time set but UserPersonId 0 passes the first two
		/// checks and fails the third. The collector's Add and SaveSingleTenant both call this, so
		/// an invalid record is never written.
		/// </summary>
		public bool IsValid()
        {
			if (AppOperation == null || AppOperation.Type == 0)
				return false;

			// DateTime.MinValue is the default of an unset DateTime, so a record whose start time
			// was never assigned is rejected.
			if (this.OperationStart == DateTime.MinValue)
				return false;

			if (this.UserPersonId <= 0)
				return false;

			return true;
        }
	}

	/// <summary>
	/// Lookup built from the dictionary initializer below; each Performance exposes one through its
	/// AppOperations field.
	/// </summary>
	public class AppOperations
    {		
		/// <summary>
		/// A code with no entry, such as ApiCall (48), makes the indexer throw
		/// KeyNotFoundException, which the catch turns into null, so callers must handle null.
		/// </summary>
		public AppOperation GetOperationByType(AppOperation.OperationType type)
		{
			try
			{
				return operations[type];
			}
			catch
			{
				return null;
			}
		}		

		/// <summary>
		/// Maps a stored int back to its operation. For example, 5 casts to
		/// SDWA_NewTicketFromCatalog_Send and finds that entry, while 999 casts to an unnamed value
		/// with no entry and comes back as null from the typed overload.
		/// </summary>
		public AppOperation GetOperationByType(int appOperationId)
        {
			AppOperation.OperationType type;

			try
			{
				type = (AppOperation.OperationType)appOperationId;
			}
			catch
            {
				return null;
			}

			return GetOperationByType(type);
		}

		/// <summary>
		/// The first flag is server timing and the second is client timing; every entry is timed on
		/// the server, and only the _Load entries are also timed on the client. Keys must be
		/// unique, because a duplicate throws ArgumentException when AppOperations is constructed.
		/// An alias is the same key as its base name, so adding CreateTicket next to
		/// SDWA_NewTicketFromCatalog_Send would throw. Keep each key equal to its AppOperation's
		/// Type, since the saver stores the Type.
		/// </summary>
		private System.Collections.Generic.Dictionary<AppOperation.OperationType, AppOperation> operations = new System.Collections.Generic.Dictionary<AppOperation.OperationType, AppOperation>()
		{
			{ AppOperation.OperationType.SDWA_GridView_Load, new AppOperation(AppOperation.OperationType.SDWA_GridView_Load, true, true) },

			{ AppOperation.OperationType.SDWA_NewTicket_Load, new AppOperation(AppOperation.OperationType.SDWA_NewTicket_Load, true, true) },
			{ AppOperation.OperationType.SDWA_NewTicket_Send, new AppOperation(AppOperation.OperationType.SDWA_NewTicket_Send, true, false) },
			{ AppOperation.OperationType.SDWA_NewTicketFromCatalog_Load, new AppOperation(AppOperation.OperationType.SDWA_NewTicketFromCatalog_Load, true, true) },
			{ AppOperation.OperationType.SDWA_NewTicketFromCatalog_Send, new AppOperation(AppOperation.OperationType.SDWA_NewTicketFromCatalog_Send, true, false) },
			{ AppOperation.OperationType.SDWA_EditTicket_Load, new AppOperation(AppOperation.OperationType.SDWA_EditTicket_Load, true, true) },
			{ AppOperation.OperationType.SDWA_SectionCatalog_Load, new AppOperation(AppOperation.OperationType.SDWA_SectionCatalog_Load, true, true) },

			{ AppOperation.OperationType.SDWA_NewAct_Load, new AppOperation(AppOperation.OperationType.SDWA_NewAct_Load, true, true) },
			{ AppOperation.OperationType.SDWA_NewAct_Send, new AppOperation(AppOperation.OperationType.SDWA_NewAct_Send, true, false) },

			{ AppOperation.OperationType.SDWA_ResolveTicket_Send, new AppOperation(AppOperation.OperationType.SDWA_ResolveTicket_Send, true, false) },
			{ AppOperation.OperationType.SDWA_AssignTicket_Send, new AppOperation(AppOperation.OperationType.SDWA_AssignTicket_Send, true, false) },

			{ AppOperation.OperationType.SDWA_TicketDetailTabRelations_Load, new AppOperation(AppOperation.OperationType.SDWA_TicketDetailTabRelations_Load, true, true) },
			{ AppOperation.OperationType.SDWA_TicketDetailTabCommunication_Load, new AppOperation(AppOperation.OperationType.SDWA_TicketDetailTabCommunication_Load, true, true) },
			{ AppOperation.OperationType.SDWA_SendMessage_Send, new AppOperation(AppOperation.OperationType.SDWA_SendMessage_Send, true, false) },

			{ AppOperation.OperationType.SDWA_TicketDetailTabObjects_Load, new AppOperation(AppOperation.OperationType.SDWA_TicketDetailTabObjects_Load, true, true) },

			{ AppOperation.OperationType.SDWA_NewTicketFromMail_Send, new AppOperation(AppOperation.OperationType.SDWA_NewTicketFromMail_Send, true, false) },

			{ AppOperation.OperationType.Apps_Run, new AppOperation(AppOperation.OperationType.Apps_Run, true, false) },
			{ AppOperation.OperationType.Apps_ClassMethodRun, new AppOperation(AppOperation.OperationType.Apps_ClassMethodRun, true, false) },			
			{ AppOperation.OperationType.AS_NewTicketFromMail, new AppOperation(AppOperation.OperationType.AS_NewTicketFromMail, true, false) },
			{ AppOperation.OperationType.AS_LoadMailToExistingTicket, new AppOperation(AppOperation.OperationType.AS_LoadMailToExistingTicket, true, false) },

			{ AppOperation.OperationType.AS_CurentTargetRecalc, new AppOperation(AppOperation.OperationType.AS_CurentTargetRecalc, true, false) },
			{ AppOperation.OperationType.AS_SlaAlertDisplayRecalc, new AppOperation(AppOperation.OperationType.AS_SlaAlertDisplayRecalc, true, false) },
			{ AppOperation.OperationType.AS_SlaNonsummaryRuleRecalc, new AppOperation(AppOperation.OperationType.AS_SlaNonsummaryRuleRecalc, true, false) },
			{ AppOperation.OperationType.AS_SlaSummaryRuleRecalc, new AppOperation(AppOperation.OperationType.AS_SlaSummaryRuleRecalc, true, false) },
			{ AppOperation.OperationType.AS_ApprovalExpirationCheck, new AppOperation(AppOperation.OperationType.AS_ApprovalExpirationCheck, true, false) },

			{ AppOperation.OperationType.SDWA_TicketsGrid_UnreadCountRefresh, new AppOperation(AppOperation.OperationType.SDWA_TicketsGrid_UnreadCountRefresh, true, false) },
			{ AppOperation.OperationType.SDWA_LoginForms_Send, new AppOperation(AppOperation.OperationType.SDWA_LoginForms_Send, true, false) },
			{ AppOperation.OperationType.SDWA_LoginIntegrated, new AppOperation(AppOperation.OperationType.SDWA_LoginIntegrated, true, false) },
			{ AppOperation.OperationType.SDWA_HomePage_Load, new AppOperation(AppOperation.OperationType.SDWA_HomePage_Load, true, true) },
			{ AppOperation.OperationType.WA_SuggestField, new AppOperation(AppOperation.OperationType.WA_SuggestField, true, false) },
			{ AppOperation.OperationType.SDWA_AssignTicket_Load, new AppOperation(AppOperation.OperationType.SDWA_AssignTicket_Load, true, true) },
			{ AppOperation.OperationType.SDWA_SelfAssignTicket, new AppOperation(AppOperation.OperationType.SDWA_SelfAssignTicket, true, false) },

			{ AppOperation.OperationType.AS_DbOptimization_Statistics, new AppOperation(AppOperation.OperationType.AS_DbOptimization_Statistics, true, false) },
			{ AppOperation.OperationType.AS_DbOptimization_Indexes, new AppOperation(AppOperation.OperationType.AS_DbOptimization_Indexes, true, false) },
			{ AppOperation.OperationType.AS_DbOptimization_SearchLog, new AppOperation(AppOperation.OperationType.AS_DbOptimization_SearchLog, true, false) },
			// Measured on the server only, as the register controller records it.
			{ AppOperation.OperationType.OnUserFirstLogin, new AppOperation(AppOperation.OperationType.OnUserFirstLogin, true, false) },
		};
	}

}
