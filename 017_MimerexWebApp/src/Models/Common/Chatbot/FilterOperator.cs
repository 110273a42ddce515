using System.ComponentModel;

namespace Mimerex.WebApp.Models.Common.Chatbot;

/// <summary>
/// The operators the chatbot's filters name (the Description texts of the query models list them
/// by these names, so the names are part of the chatbot's instructions).
/// </summary>
[Description("Operator to apply for filtering.")]
public enum FilterOperator
{
    Eq,
    Neq,
    Gt,
    Lt,
    Gte,
    Lte,
    Contains,
    StartsWith
}
