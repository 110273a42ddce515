/*
 * Declares two structs with public fields: HwFormConfig groups three request strings, and
 * NodeFolderBaseHW pairs a node id and name with a list of HwNode sub-nodes.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.ViewModels.Common.Icon;
using Microsoft.AspNetCore.Mvc;
using Microsoft.CodeAnalysis;
using Microsoft.Extensions.Logging;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.TermStore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Dynamic;
using System.Security.Cryptography;

namespace Mimerex.WebApp.Controllers.SD
{
    public struct HwFormConfig
    {
        public string RequestForHwCatalogPath;
        public string RequestForHwCategories;
        public string RequestForHwCurrency;
    }

    public struct NodeFolderBaseHW
    {
        public int nodeId;
        public string nodeName;
        /// <summary>
        /// Copying the struct copies only this list reference, so every copy shares one list; a
        /// default instance holds null here.
        /// </summary>
        public List<HwNode> subNodesSelectList;
    }
}
