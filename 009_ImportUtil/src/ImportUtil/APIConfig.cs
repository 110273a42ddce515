/*
 * Connects the Mimerex API to this tool: it installs three providers into ProviderSetting and
 * wraps the library's init and dispose calls. ConfigureMimerexAPI stores the connection string in
 * a static field. The nested providers read that field each time they are called, so database-name
 * lookups, fallback connections and background job clients all use the last string passed in.
 * Program calls InitLibrary, then ConfigureMimerexAPI, and DisposeLibrary after the import.
 */
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Hangfire;
using Microsoft.Data.SqlClient;
using System;
using System.Data;

namespace ImportUtil
{
	public static class APIConfig
	{
		/// <summary>
		/// Shared by every provider below; it stays null until ConfigureMimerexAPI runs.
		/// </summary>
		static string connectionString;

		public static void ConfigureMimerexAPI(int personId, IDbConnection conn, IDbTransaction trans, string connString)
		{
			// This is set before the providers are created, but they read the field when called
			// rather than when constructed.
			connectionString = connString;
			ProviderSetting.ApplicationContextProvider = new ApplicationContextProvider(personId);
			ProviderSetting.ConnectionProvider = new ImportUtilConnectionProvider(conn, trans);
			ProviderSetting.BackgroundJobClientProvider = new BackgroundJobClientProvider();
		}

		public static void InitLibrary()
		{
			LibraryLifecycle.Init();
		}

		public static void DisposeLibrary()
		{
			LibraryLifecycle.DisposeLibrary();
		}

		class ApplicationContextProvider : IApplicationContextProvider
		{
			int personId;
			public ApplicationContextProvider(int personId)
			{
				this.personId = personId;
			}
			public string GetApplicationName()
			{
				return "ImportUtil";
			}

			public int GetCurrentPersonId()
			{
				return personId;
			}

			public string GetDatabaseName()
			{
				try
				{
					// Takes the catalog from the string. For example, "...;Initial Catalog=D;..."
					// gives "D". A string the builder rejects gives an empty name instead of an
					// exception.
					return new SqlConnectionStringBuilder(connectionString).InitialCatalog;
				}
				catch
				{
					return "";
				}
			}

			public string GetOrganization()
			{
				return "";
			}

			public string GetUserComputerName()
			{
				return "";
			}

			public string GetUserIPAddress()
			{
				return "";
			}

			public string GetConnectionString()
			{
				return "";
			}
		}
		class ImportUtilConnectionProvider : IDbConnectionProvider
		{
			IDbConnection Connection;
			IDbTransaction Transaction;

			public ImportUtilConnectionProvider(IDbConnection connection, IDbTransaction transaction)
			{
				Connection = connection;
				Transaction = transaction;
			}
			public IDbConnection GetDbConnection()
			{
				// When a connection was given to the constructor, the same object is returned on
				// every call. Only when none was given does each call build a new, unopened
				// SqlConnection from the stored string.
				if( Connection != null)
				{
					return Connection;
				} else
				{
					return new SqlConnection(connectionString);
				}
			}

			public IDbTransaction GetDbTransaction()
			{
				if (Transaction != null)
				{
					return Transaction;
				}
				else
				{
					return null;
				}
			}

			public void RegisterAfterCommitAction(Action commitAction)
			{
			}

			public void ReleaseConnection(IDbConnection connection)
			{
				connection.Close();
			}

			public void TransactionCreated(IDbTransaction transaction)
			{
			}

			public void TransactionEnded()
			{

			}
		}
		class BackgroundJobClientProvider : IBackgroundJobClientProvider
		{
			public Func<IBackgroundJobClient> GetProvider()
			{
				return () => Mimerex.API.Setting.Hangfire.MimerexBackgroundJob.MimerexBackgroundJobClientFactory.Invoke(connectionString).Invoke();
			}
		}
	}
}
