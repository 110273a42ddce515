using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context;
using Mimerex.Service.Infrastructure;
using Mimerex.Tests.Shared;

namespace Mimerex.Service.Tests;

/// <summary>
/// A fresh database from Database/ for a test class, its data made through the product's SQL or its
/// services (resolved from the service's own provider, on the flow of this tenant).
/// </summary>
public abstract class ServiceDatabase(string prefix)
{
    protected readonly string connectionString = TestSqlServer.NewDatabase(prefix);

    protected int Scalar(string sql, object? parameters = null) => Convert.ToInt32(Value(sql, parameters));

    protected object? Value(string sql, object? parameters = null)
    {
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        if (parameters != null)
            foreach (var property in parameters.GetType().GetProperties())
                command.Parameters.AddWithValue("@" + property.Name, property.GetValue(parameters) ?? DBNull.Value);
        var value = command.ExecuteScalar();
        return value is DBNull ? null : value;
    }

    /// <summary>The warnings and errors the service logged, for failure messages.</summary>
    protected static string Logged => string.Join(Environment.NewLine, ServiceHost.Log);

    protected void Execute(string sql, object? parameters = null) => Value(sql, parameters);

    protected int Person(string name, string email) => Scalar(@"INSERT dbo.tPerson (sPerson, sPersonEmail, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
        VALUES (@name, @email, 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()", new { name, email });

    /// <summary>Runs the code with the service's provider on this tenant's flow, as a planner's task runs.</summary>
    protected T InTenant<T>(Func<IServiceProvider, T> work)
    {
        var services = ServiceHost.Services;
        Mimerex.API.Utils.CacheUtil.ClearCache();
        return Task.Run(() =>
        {
            DatabaseConfig.SetConnectionString(connectionString);
            APIConfig.InitTenant(string.Empty);
            MimerexAppsConfig.InitTenant(connectionString);
            MimerexContext.DbContextProvider.StartNewContextAfterFork();
            using var scope = services.CreateScope();
            return work(scope.ServiceProvider);
        }).GetAwaiter().GetResult();
    }

    protected Task Run(string taskName) => ServiceHost.RunAsync(taskName, connectionString);

    protected Task Run<T>() where T : Mimerex.Service.Tasks.Interfaces.TaskBase => ServiceHost.RunAsync<T>(connectionString);

    /// <summary>A ticket of the section for the requester, created by the product's ticket service.</summary>
    protected int Ticket(int sectionId, int requesterId, string subject) => InTenant(sp =>
        sp.GetRequiredService<ICreateTicketService>().Create(new NewTicketModel
        {
            Ticket = new tHdTicket { liHdTicketHdSectionId = sectionId, liHdTicketUserPersonId = requesterId, sHdTicket = subject },
            Description = new HtmlTextModel("<p>" + subject + "</p>"),
            LoadRequesterData = true,
            SendNotification = false,
            AssignSolver = false,
            IgnoreRights = true,
            IgnoreRequiredColumns = true
        }).iHdTicketId);
}
