/*
 * Carries one handover message to be sent: the recipient's email and locale, the source node, a
 * memo, the creation time and separate day counts for person, technician and team.
 */
using System;

namespace Mimerex.WebApp.Models.AM.ElectronicHandover
{
    public class ElectronicHandoverMessageToSendModel
    {
        public int AtomId { get; set; }
        public DateTime Created { get; set; }
        public int PersonAfterDays { get; set; }
        public int TechnicianAfterDays { get; set; }
        public int TeamAfterDays { get; set; }
        public string Memo { get; set; }
        public string PersonEmail { get; set; }
        public int SrcNodeId { get; set; }
        public int PersonLocaleId { get; set; }
        public string Id { get; set; }
        public string SrcNodeName { get; set; }

        public ElectronicHandoverMessageToSendModel() { }
    }
}
