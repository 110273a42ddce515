/*
 * Holds the software library update settings as plain properties. UpdateKind is numbered from 1 to
 * 3, so an UpdateKindId that was never set has the value 0, which matches no named member.
 */
using Newtonsoft.Json;
using static System.Net.Mime.MediaTypeNames;

namespace Mimerex.WebApp.Models.Admin.SettingsAM
{
    public class SwLibModel
    {
        public enum UpdateKind
        {
            Internet = 1,
            File = 2,
            None = 3
        }

        public UpdateKind UpdateKindId { get; set; }

        public string LoadFromPath { get; set; }

        public bool EvalAllDetAfterDownload { get; set; }

        public string SendContactEmail { get; set; }

        public bool SendAnonymously { get; set; }

        public int? CheckNewLibDays { get; set; }
        
        public bool SearchUnknownSW { get; set; }

        public bool DownloadLib { get; set; }
    }
}
