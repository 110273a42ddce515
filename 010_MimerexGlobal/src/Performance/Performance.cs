/*
 * Collects operation timing records in memory and writes them to SQL Server in batches on a timer.
 * Callers reach the one collector through Performance.Instance.Data: Add validates a record and
 * queues it under a lock, and on each tick Save takes the whole queue and inserts each record and
 * its data rows. In multitenant mode records are grouped by Domain and each group goes to that
 * tenant's database; otherwise all go to the single database. A configured interval of zero or
 * less turns measurement off, so Add ignores records and no timer starts.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Timers;
using Mimerex.Global.Performance.Models;
using Microsoft.Data.SqlClient;

namespace Mimerex.Global.Performance
{
    public sealed class Performance
	{
		/// <summary>
		/// The volatile field and the second null check under syncRoot ensure only one Performance
		/// is built and other threads see it fully constructed.
		/// </summary>
		static volatile Performance instance;
		
		private static object syncRoot = new Object();
		/// <summary>
		/// Static, so every Performance shares this one collector; creating it reads the interval
		/// setting and may start the timer.
		/// </summary>
		private static IPerformanceDataCollector DataCollector = new PerformanceDataCollector();
		
		public AppOperations AppOperations = new AppOperations();

		public static List<string> FilteredRecordsApps = new List<string>()
		{
			"IGeneralCommand_Show",
			"IEntityTab_Show",
			"IView_Show",
			"IEntityCommand_Show",
			"ICommand_Show"
		};

		public static List<string> SkippedRecordsApps = new List<string>()
		{
			"GetGeneralCommand",
			"GetCommand"
		};

		public static List<string> FilteredTasks = new List<string>()
		{
			"AS_ApprovalExpirationCheck",
			"AS_SlaAlertDisplayRecalc",
			"AS_SlaNonsummaryRuleRecalc",
			"AS_SlaSummaryRuleRecalc",
		};

		Performance()
		{
			
		}

		public static Performance Instance
		{
			get 
			{
				if (instance == null) 
				{
					lock (syncRoot) 
					{
						if (instance == null) 
							instance = new Performance();
					}
				}

				return instance;
			}
		}

		public IPerformanceDataCollector Data => DataCollector;
	}

	class PerformanceDataCollector : IPerformanceDataCollector
    {
		private readonly int DefaultSaveIntervalSeconds = 30;
		private readonly int SplitInsertQueryLimit = 500;

		private int SaveIntervalSeconds;
		private List<AppOperationRecord> AppOperationRecords = new List<AppOperationRecord>();
		private System.Timers.Timer Timer = new System.Timers.Timer();
		private object LockObj = new object();

		public PerformanceDataCollector()
        {
			LoadSaveInterval();
			SetUpTimer();
			SetLogger();
		}

		private void SetUpTimer()
        {			
			if (!IsMeasurementEnabled())
				return;

			// System.Timers.Timer repeats by default and raises Elapsed on a thread-pool thread,
			// so Save runs alongside callers of Add; LockObj guards the queue between them.
			Timer.Elapsed += new ElapsedEventHandler(Save);
			Timer.Interval = SaveIntervalSeconds * 1000;	//miliseconds
			Timer.Enabled = true;
		}

		private void SetLogger()
        {
		}

		/// <summary>
		/// Silently drops the record when measurement is off or IsValid fails. A null record throws
		/// NullReferenceException at IsValid.
		/// </summary>
		public void Add(AppOperationRecord record)
        {
			if (!IsMeasurementEnabled())
				return;

			if (!record.IsValid())
				return;

			lock (LockObj)
            {
				AppOperationRecords.Add(record);
            }
		}
        
		/// <summary>
		/// Any exception, such as an unknown tenant or a failed connection, is swallowed so later
		/// ticks still run. Records already taken from the queue in that pass are not put back.
		/// </summary>
		private void Save(object sender, ElapsedEventArgs e)
        {
			try
			{
				if (IsMeasurementEnabled())
					SaveToDb();
				else
					AppOperationRecords.Clear();
			}
			catch
			{
			}
		}

		private void LoadSaveInterval()
        {
			int seconds;
			// Example: a setting of 0 or -5 turns measurement off, and a missing or non-numeric
			// setting gives 30.
			SaveIntervalSeconds = int.TryParse(ConfigurationManager.AppSettings["Perf.AppOperation.SaveSeconds"], 
				out seconds) ? seconds : DefaultSaveIntervalSeconds;
		}

		public bool IsMeasurementEnabled()
		{
			return SaveIntervalSeconds > 0;
		}

		/// <summary>
		/// The queue is copied and cleared inside the lock so the database work runs outside it and
		/// Add is not blocked. Records added during a save wait for the next tick.
		/// </summary>
		private void SaveToDb()
        {
			List<AppOperationRecord> recordsToSave = new List<AppOperationRecord>();

			//check whether there is or not any records to save and copy them if there are
			lock (LockObj)
            {
				if (AppOperationRecords.Count == 0)
					return;

				recordsToSave = new List<AppOperationRecord>(AppOperationRecords);					
				AppOperationRecords.Clear();					
			}

			if (recordsToSave == null || recordsToSave.Count == 0)
				return;

			if (Connection.Multitenant.IsEnabled)
				SaveMultitenant(recordsToSave);
			else
			{
				// The null domain is not used here: with multitenancy off, GetConnectionString
				// returns the single-tenant connection string.
				using (SqlConnection conn = new SqlConnection(
					Connection.ConnectionStringHelper.GetConnectionString(null)))
				{
					conn.Open();
					SaveSingleTenant(recordsToSave, conn);
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Records with no Domain are dropped, since no tenant database can be chosen for them.
		/// Each pass takes the first remaining domain, saves all its records over one connection,
		/// then removes them. For example, domains a, b, a take two passes, and the first saves
		/// both a records.
		/// </summary>
		private void SaveMultitenant(List<AppOperationRecord> recordsToSave)
		{	
			recordsToSave.RemoveAll(x => string.IsNullOrEmpty(x.Domain));

			while (recordsToSave.Count > 0)
			{
				string domain = recordsToSave.First().Domain;
				List<AppOperationRecord> recordForDomain = recordsToSave.Where(x => x.Domain == domain).ToList();

				using (SqlConnection conn = new SqlConnection(
					Connection.Multitenant.GetConnectionStringForDomain(domain)))
				{
					conn.Open();
					SaveSingleTenant(recordForDomain, conn);
					conn.Close();
				}

				recordsToSave.RemoveAll(x => x.Domain == domain);
			}
		}
		
		/// <summary>
		/// Works in two phases on the open connection. First it inserts each valid record with one
		/// prepared command, reads the new id from OUTPUT INSERTED.id and collects that record's
		/// data paired with the id. Then it inserts every collected data row. A record whose insert
		/// throws is skipped together with its data.
		/// </summary>
		private void SaveSingleTenant(List<AppOperationRecord> recordsToSave, SqlConnection conn)
		{	
			//The SqlParameterCollection must contain an SqlParameter for each parameter in the SqlCommand, and those SqlParameters must match the parameter names. 
			string aorInsertQuery = "INSERT into Perf.AppOperationRecord (AppOperationId, OperationStart, ServerDurationSeconds, ClientDurationSeconds, UserPersonId) " +
			" OUTPUT INSERTED.id VALUES (@opId, @opStart, @sDuration, @cDuration, @userId) ";

			string aordInsertQuery = "INSERT INTO Perf.AppOperationRecordData (AppOperationRecordId, DataName, TextDataValue, IntDataValue, FloatDataValue) " +
				" VALUES (@recordId, @dataName, @textValue, @intValue, @floatValue) ";
			var dataToSave = new List<KeyValuePair<long, AppOperationData>>();
						
			using (SqlCommand cmd = new SqlCommand(aorInsertQuery, conn))
			{
				SqlParameter opIdParam = new SqlParameter("@opId", SqlDbType.Int, 0);
				SqlParameter opStartParam = new SqlParameter("@opStart", SqlDbType.DateTime, 0);
				SqlParameter sDurationParam = new SqlParameter("@sDuration", SqlDbType.Float, 0);
				SqlParameter cDurationParam = new SqlParameter("@cDuration", SqlDbType.Float, 0);
				SqlParameter userIdParam = new SqlParameter("@userId", SqlDbType.Int, 0);

				cmd.Parameters.Add(opIdParam);
				cmd.Parameters.Add(opStartParam);
				cmd.Parameters.Add(sDurationParam);
				cmd.Parameters.Add(cDurationParam);
				cmd.Parameters.Add(userIdParam);

				cmd.Prepare();

				foreach (AppOperationRecord record in recordsToSave)
				{
					if (!record.IsValid())
						continue;
					
					// Parameters are set by index in the order they were added, from 0 (@opId) to
					// 4 (@userId), so reordering the Add calls above changes which value goes
					// where.
					cmd.Parameters[0].Value = (int)record.AppOperation.Type;
					cmd.Parameters[1].Value = record.OperationStart;
					cmd.Parameters[2].Value = record.ServerDurationSeconds;
					cmd.Parameters[3].Value = record.ClientDurationSeconds;
					cmd.Parameters[4].Value = record.UserPersonId;

					try
					{
						// The unboxing cast needs the id to come back as bigint; any other type
						// throws, and the catch skips the record.
						record.id = (long)cmd.ExecuteScalar();
					}
					catch
                    {
						continue;
					}

					if (record.AppOperationData != null)
					{
						foreach (AppOperationData data in record.AppOperationData)
						{
							dataToSave.Add(new KeyValuePair<long, AppOperationData>(record.id.Value, data));
						}
					}
				}

				//save the collected operation data
				if (dataToSave.Count > 0)
				{
					using (var dataCmd = new SqlCommand(aordInsertQuery, conn))
					{
						dataCmd.Parameters.Add("@recordId", SqlDbType.BigInt);
						dataCmd.Parameters.Add("@dataName", SqlDbType.NVarChar, -1);
						dataCmd.Parameters.Add("@textValue", SqlDbType.NVarChar, -1);
						dataCmd.Parameters.Add("@intValue", SqlDbType.Int);
						dataCmd.Parameters.Add("@floatValue", SqlDbType.Float);

						foreach (var item in dataToSave)
						{
							AppOperationData data = item.Value;

							dataCmd.Parameters["@recordId"].Value = item.Key;
							// Nulls are replaced before sending. For example, new
							// AppOperationData("x", 5) writes "", 5 and 0.0 for text, int and
							// float.
							dataCmd.Parameters["@dataName"].Value = data.DataName ?? string.Empty;
							dataCmd.Parameters["@textValue"].Value = data.TextDataValue ?? string.Empty;
							dataCmd.Parameters["@intValue"].Value = data.IntDataValue ?? 0;
							dataCmd.Parameters["@floatValue"].Value = (double)(data.FloatDataValue ?? 0);

							dataCmd.ExecuteNonQuery();
						}
					}
				}
			}
		}
    }
}
