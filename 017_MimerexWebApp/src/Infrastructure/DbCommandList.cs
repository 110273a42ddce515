/*
 * Accumulates SQL statements and their parameters, splitting them into batches below the SQL
 * Server parameter limit. Call AddParameter for each value of a statement, then AddSql with its
 * text. Execute flushes the remainder and passes each batch to the caller's action in order.
 */
using Mimerex.Context;
using Mimerex.WebApp.Models;
using Dapper;
using System;
using System.Collections.Generic;
using System.Text;

namespace Mimerex.WebApp.Infrastructure;
public class DbCommandList
{

    const int MaxParameterCount = 2000; // sql server limit: 2100
    int ParameterCount;
    public string ParameterPrefix { get; set; } = "p";
    public string AddParameter(object value)
    {
        ParameterCount++;
        var parameterName = $"@{ParameterPrefix}{ParameterCount}";
        Parameters.Add(parameterName, value);
        return parameterName;
    }
    readonly StringBuilder SqlText = new();
    DynamicParameters Parameters = new DynamicParameters();
    readonly List<Command> Commands = new List<Command>();
    public void AddSql(string query)
    {
        SqlText.AppendLine(query);
        // The split is checked only after a whole statement is appended, so a statement's
        // parameters are never split across batches. A batch can exceed 2000 by the last
        // statement's parameters.
        if (ParameterCount >= MaxParameterCount)
        {
            AddCommand();
        }
    }
    void AddCommand()
    {
        Commands.Add(new Command
        {
            Parameters = Parameters,
            CommandText = SqlText.ToString(),
        });
        SqlText.Clear();
        Parameters = new DynamicParameters();
        // Parameter names restart at p1 in each batch, which works because each batch has its own
        // DynamicParameters.
        ParameterCount = 0;
    }
    public bool Execute(Action<string, DynamicParameters> action)
    {
        if (SqlText.Length > 0)
        {
            AddCommand();
        }
        if (Commands.Count == 0)
        {
            return false;
        }

        foreach (var command in Commands)
        {
            action.Invoke(command.CommandText, command.Parameters);
        }
        Commands.Clear();
        return true;
    }

    class Command
    {
        public string CommandText { get; set; }
        public DynamicParameters Parameters { get; set; }
    }
}
