using System.ComponentModel;

namespace Mimerex.WebApp.Models.Common.Chatbot;

/// <summary>
/// Sort direction of a chatbot query; a query that gives none sorts descending (the default value).
/// </summary>
[Description("Sort direction.")]
public enum OrderDirection
{
    Descending,
    Ascending
}
