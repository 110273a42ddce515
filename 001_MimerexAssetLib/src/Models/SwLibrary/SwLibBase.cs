/*
 * Shared base for the software library records, carrying UID, optional Flags, an IsValid flag, an
 * optional CertifiedBy and a TimeStamp that starts at DateTime.MinValue.
 */
using System;

namespace Mimerex.Asset.Lib.Models.SwLibrary
{
    public class SwLibBase
    {
        public int UID { get; set; } = 0;
        public int? Flags { get; set; }
        public bool IsValid { get; set; } = false;
        public string? CertifiedBy { get; set; }
        public DateTime TimeStamp { get; set; } = DateTime.MinValue;
    }
}
