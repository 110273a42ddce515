/*
 * Holds the detection settings as plain properties with no logic. ScheduleDays adds a conversion
 * between seven weekday flags and an int bitmask.
 */
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models.Admin.SettingsAM
{
    public class DetectionModel
    {
        public bool KeepOnlyOneDetection { get; set; }

        public string AgentAuthCode { get; set; }

        public bool CreateNewComputers { get; set; }

        public bool SchedEvalActive { get; set; }

        public double SchedEvalTimeFrom { get; set; }

        public double SchedEvalTimeTo { get; set; }

        public int? SchedEvalDayExc { get; set; }

        public bool AutoLoadActive { get; set; }

        public string AutoLoadFolder { get; set; }

        public string AutoLoadStorageConString { get; set; }

        public bool AutoLoadDeleteOnSucc { get; set; }

        public bool AutoloadDeleteOnFail { get; set; }

    }

    public class ScheduleDays
    {
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }

        /// <summary>
        /// Sunday is bit 0x01 and each next day doubles the bit, up to Saturday at 0x40. For
        /// example, 0x41 (65) gives Sunday and Saturday. Bits above 0x40 are ignored.
        /// </summary>
        public static ScheduleDays IntToDays (int inp)
        {
            var retVal = new ScheduleDays();
            retVal.Sunday = (inp & 0x01) == 0x01;
            retVal.Monday = (inp & 0x02) == 0x02;
            retVal.Tuesday = (inp & 0x04) == 0x04;
            retVal.Wednesday = (inp & 0x08) == 0x08;
            retVal.Thursday = (inp & 0x10) == 0x10;
            retVal.Friday = (inp & 0x20) == 0x20;
            retVal.Saturday = (inp & 0x40) == 0x40;

            return retVal;
        }

        public int DaysToInt ()
        {
            // This is the inverse of IntToDays, and a round trip holds for any value from 0 to
            // 0x7F. For example, Monday and Friday give 0x02|0x20 = 34.
            int retVal = 0;

            retVal |= Sunday ? 0x01 : 0x0;
            retVal |= Monday ? 0x02 : 0x0;
            retVal |= Tuesday ? 0x04 : 0x0;
            retVal |= Wednesday ? 0x08 : 0x0;
            retVal |= Thursday ? 0x10 : 0x0;
            retVal |= Friday ? 0x20 : 0x0;
            retVal |= Saturday ? 0x40 : 0x0;

            return retVal;
        }
    }
}
