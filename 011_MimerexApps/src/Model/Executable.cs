/*
 * Pairs an instance of an app interface with its script id, app id and script name.
 */
using Mimerex.API.Common.Model.Database;
using Microsoft.Data.SqlClient;
using System;

namespace Mimerex.Apps.Model
{
    internal class Executable<InterfaceType>
    {
        public InterfaceType? Type { get; set; }
        public int ScriptId { get; set; }
        public int AppId { get; set; }
        public string? ScriptName { get; set; }
    }
}
