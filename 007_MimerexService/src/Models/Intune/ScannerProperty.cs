/*
 * Describes how one source value becomes a kind-coded property: a source member name, a target
 * kind code, behaviour flags and an optional scaling coefficient. The three-argument and
 * two-argument constructors build templates that have no value. The copy constructor takes a
 * template plus a raw value, scales or formats that value, and copies the flags. ToString renders
 * the stored value as text.
 */
using Mimerex.API.AM.Model;
using System;
using System.Collections.Generic;
using static Mimerex.Service.Models.Intune.ScannerProperty;

namespace Mimerex.Service.Models.Intune
{
    /// <summary>
    /// Defines property used for device scanning.
    /// </summary>
    internal class ScannerProperty
    {
        /// <summary>
        /// Set only by the coefficient constructor and the copy constructor; being readonly, it
        /// cannot change afterwards.
        /// </summary>
        readonly double? calcCoefficient = null;

        public string IntuneAttrName { get; set; }
        public Kind.KindCode AmKindCode { get; set; }

        /// <summary>
        /// The setter is private and only the copy constructor assigns it, so template instances
        /// keep Value null.
        /// </summary>
        public object Value { get; private set; }
        public Behavior Flags { get; private set; }

        public override string ToString()
        {
            // Null prints as "null". A DateTime is written with a literal trailing Z and is not
            // converted to UTC first.
            if (Value == null)
            {
                return "null";
            }

            if (Value.GetType() == typeof(DateTime))
            {
                return ((DateTime)Value).ToString("yyyy-MM-ddTHH:mm:ssZ");
            }

            return Value.ToString() ?? "";

        }

        public ScannerProperty(string intuneAttrName, Kind.KindCode kindCode, Behavior flags)
        {
            IntuneAttrName = intuneAttrName;
            AmKindCode = kindCode;
            Flags = flags;
        }

        public ScannerProperty(string intuneAttrName, Kind.KindCode kindCode)
        {
            IntuneAttrName = intuneAttrName;
            AmKindCode = kindCode;
            Flags = Behavior.None;
        }

        /// <summary>
        /// Flags are forced to None here, so a template with a coefficient cannot also carry
        /// Behavior flags.
        /// </summary>
        public ScannerProperty(string intuneAttrName, Kind.KindCode kindCode, double? calcCoefficient)
        {
            IntuneAttrName = intuneAttrName;
            AmKindCode = kindCode;
            this.calcCoefficient = calcCoefficient;
            Flags = Behavior.None;
        }

        /// <summary>
        /// With a coefficient, the value is read as a boxed long, with null or any other type
        /// counting as 0, and the scaled result is truncated to int: 8589934592 × 1/1073741824
        /// gives 8. Without one, a LogDateTimeLastConnect value must be a DateTime or null and is
        /// stored as formatted text, or null. Other values are stored as given.
        /// </summary>
        public ScannerProperty(ScannerProperty prop, object value)
        {
            IntuneAttrName = prop.IntuneAttrName;
            AmKindCode = prop.AmKindCode;
            calcCoefficient= prop.calcCoefficient;

            if(calcCoefficient !=  null)
            {
                Value = (int)((value as long?).GetValueOrDefault() * calcCoefficient)!.Value;
            }
            else
            {
                Value = ((long?)AmKindCode == (long)Kind.KindCode.LogDateTimeLastConnect) ? ((DateTime?)value)?.ToString("yyyy-MM-ddTHH:mm:ssZ") : value;
            }

           
            Flags = prop.Flags;

            
        }

        /// <summary>
        /// Bit flags meant to be combined with |; IsLocking | TrimValue | AlwaysUpdate has the
        /// value 7.
        /// </summary>
        [Flags]
        public enum Behavior
        {
            None = 0,
            IsLocking = 1 << 0,
            TrimValue = 1 << 1,
            AlwaysUpdate = 1 << 2,
        }

    }
}
