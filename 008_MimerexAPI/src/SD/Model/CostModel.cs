/*
 * Holds the cost side of an act: travel time, work time, travel distance and a no-charge flag.
 * UpdateAct writes these onto a tAct row. Equals and GetHashCode compare all four members, so two
 * models with equal values count as equal.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Global;

namespace Mimerex.API.SD.Model
{
    public class CostModel
    {
        public TimeSpan? TravelTime { get; set; }
        public TimeSpan? WorkTime { get; set; }
        public double? TravelDistance { get; set; }

        public bool DontCharge { get; set; }

        internal void UpdateAct(tAct act)
        {
            // TotalHours turns a span into fractional hours, so 1 h 30 min is stored as 1.5. A
            // null span leaves the column null.
            act.nActTravelHours = TravelTime?.TotalHours;
            act.nActWorkHours = WorkTime?.TotalHours;
            act.nActTravelKm = TravelDistance;
            act.bNoCharge = DontCharge;
        }

        public override bool Equals(object obj)
        {
            return obj is CostModel model &&
                   EqualityComparer<TimeSpan?>.Default.Equals(TravelTime, model.TravelTime) &&
                   EqualityComparer<TimeSpan?>.Default.Equals(WorkTime, model.WorkTime) &&
                   EqualityComparer<double?>.Default.Equals(TravelDistance, model.TravelDistance) &&
                   DontCharge == model.DontCharge;
        }

        public override int GetHashCode()
        {
            int hashCode = 468952941;
            // Each step multiplies the running hash and adds the next member's hash, in the same
            // member order that Equals compares.
            hashCode = hashCode * -1521134295 + EqualityComparer<TimeSpan?>.Default.GetHashCode(TravelTime);
            hashCode = hashCode * -1521134295 + EqualityComparer<TimeSpan?>.Default.GetHashCode(WorkTime);
            hashCode = hashCode * -1521134295 + EqualityComparer<double?>.Default.GetHashCode(TravelDistance);
            hashCode = hashCode * -1521134295 + DontCharge.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // "hh" shows only the hours part of the TimeSpan, so 25 hours prints as "01:00".
            // "#.00" drops a leading zero, so 0.5 km prints as ".50 km". DontCharge is not shown.
            return $"{nameof(WorkTime)}: {WorkTime?.ToString(@"hh\:mm")}, {nameof(TravelTime)}: {TravelTime?.ToString(@"hh\:mm")}, {nameof(TravelDistance)}: {TravelDistance?.ToString(@"#.00 km")}";
        }
    }
}
