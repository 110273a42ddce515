/*
 * A plain data holder for one computer's software detection settings: the linked person and
 * detection method, a full-detection switch, include and exclude filter text, and a period. It has
 * no behaviour of its own.
 */
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Model.Requests;
using Mimerex.API.Common.Helpers;
using Mimerex.API.Common.Model.Constants;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Extensions;
using Mimerex.API.MS.Model.Clients.Collector.DetectionConfigApi;
using Mimerex.Service.Repository;
using Dapper;
using Microsoft.Extensions.Logging;
using static Dapper.SqlMapper;

namespace Mimerex.Service.Models.Detection.Software
{
    internal class ExtraDetection
    {
        public int ComputerId { get; set; }
        public int PersonId { get; set; }
        public int DetectMethodId { get; set; }
        public bool FullSwDet { get; set; }
        /// <summary>
        /// The include and exclude filters are kept as raw strings; nothing here parses, trims or
        /// null-checks them.
        /// </summary>
        public string SwInclude { get; set; }
        public string SwExclude { get; set; }
        public int DetectPeriod { get; set; }
    }
}
