/*
 * Wraps a tool's outcome in a JSON envelope of success flag, value and error, built through the Ok
 * and Fail factories.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Mimerex.WebApp.Models.Common.Chatbot
{
    [Description("Represents the result of a tool execution, including success status, data, and error message if any.")]
    public class ToolResult<T>
    {
        [JsonPropertyName("success")]
        [Description("Indicates whether the tool execution was successful.")]
        public bool Success { get; set; }

        [JsonPropertyName("value")]
        [Description("The value result returned by the tool execution.")]
        public T Value { get; set; }

        [JsonPropertyName("error")]
        [Description("The error message returned by the tool execution, if any.")]
        public string Error { get; set; }

        /// <summary>
        /// Sets Success to true and leaves Error null, so callers can tell the two outcomes apart
        /// by Success alone.
        /// </summary>
        public static ToolResult<T> Ok(T data)
        {
            return new ToolResult<T>
            {
                Value = data,
                Success = true
            };
        }

        /// <summary>
        /// Only Error is set, so Success stays false and Value is default(T), which is null for
        /// reference types.
        /// </summary>
        public static ToolResult<T> Fail(string error)
        {
            return new ToolResult<T>
            {
                Error = error
            };
        }
    }
}
