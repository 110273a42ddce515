/*
 * Automatic-reply settings: a status from AutomaticRepliesStatus, an optional HTML message for
 * internal replies, and an optional scheduled start and end.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.AutomaticRepliesStatus;

namespace Mimerex.API.SD.Model.SolverAvailability
{
    public class AutomaticRepliesSettingModel
    {
        public Status Status { get; set; }
        public string? InternalReplyMessageHtml { get; set; }
        public DateTime? ScheduledStart { get; set; }
        public DateTime? ScheduledEnd { get; set; }
    }
}
