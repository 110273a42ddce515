/*
 * Compares the old and new values of a changed field and converts them to typed values. The
 * helpers treat null and the empty string as the same and compare values by their ToString.
 * TrySetParsedValue uses one of the TryParse methods here to turn both sides into T, and passes
 * them to setters only when they really differ.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.API.Utils
{
    class NewChangeHelper
    {
        public static void NormalizeEmptyStrings(ref object oldValue, ref object newValue)
        {
            if (oldValue is string s1 && s1 == "")
                oldValue = null;
            if (newValue is string s2 && s2 == "")
                newValue = null;
        }

        public static bool AreValuesEquivalent(object oldValue, object newValue)
        {
            if (oldValue == null && newValue == null)
                return true;
            if ((oldValue == null && newValue is string s1 && s1 == "") ||
                (newValue == null && oldValue is string s2 && s2 == ""))
                return true;
            if (oldValue == null || newValue == null)
                return false;
            // Anything else compares by text, so the int 5 and the string "5" count as equivalent.
            return oldValue.ToString() == newValue.ToString();
        }

        public static bool TrySetParsedValue<T>(object oldValue, object newValue,
            System.Action<T> setOld, System.Action<T> setNew,
            TryParseHandler<T> tryParse)
        {
            try
            {
                T oldTyped = default;
                bool oldOk = false;
                // A value already of type T is used as is. Otherwise non-empty text goes through
                // tryParse, and a failed parse leaves that side unset.
                if (oldValue is T t1) { oldTyped = t1; oldOk = true; }
                else if (oldValue != null && oldValue.ToString() != "" && tryParse(oldValue.ToString(), out var t1b)) { oldTyped = t1b; oldOk = true; }

                T newTyped = default;
                bool newOk = false;
                if (newValue is T t2) { newTyped = t2; newOk = true; }
                else if (newValue != null && newValue.ToString() != "" && tryParse(newValue.ToString(), out var t2b)) { newTyped = t2b; newOk = true; }

                // Equal text means no real change. For example, old "1" and new "True" with
                // TryParseBool both become True, so nothing is set and false is returned.
                if (oldOk && newOk && oldTyped != null && newTyped != null && oldTyped.ToString() == newTyped.ToString())
                    return false;

                if (oldOk && oldTyped != null)
                    setOld(oldTyped);
                if (newOk && newTyped != null)
                    setNew(newTyped);

                // True is returned even when neither side parsed and no setter ran.
                return true;
            }
            catch { }
            // Any exception from parsing or from a setter ends here as false, possibly after
            // setOld has already run.
            return false;
        }

        /// <summary>
        /// Parsuje bool z textové hodnoty. Pokrývá boolean text ("True"/"False") a binární (0/1).
        /// </summary>
        public static bool TryParseBool(string input, out bool result)
        {
            // bool.TryParse ignores case and surrounding white space; only the exact texts "0" and
            // "1" are accepted on top of that.
            if (bool.TryParse(input, out result))
                return true;
            if (input == "0") { result = false; return true; }
            if (input == "1") { result = true; return true; }
            result = false;
            return false;
        }

        /// <summary>
        /// Parsuje int nebo string hodnotu. Celé číslo vrací jako int, jinak vstup jako string.
        /// </summary>
        public static bool TryParseIntOrString(string input, out IntOrString result)
        {
            // Never fails: "12" becomes the number 12, and anything else, even null, is kept as a
            // string.
            if (int.TryParse(input, out int refId))
            {
                result = IntOrString.FromInt(refId);
                return true;
            }
            result = IntOrString.FromString(input);
            return true;
        }

        /// <summary>
        /// Parsuje osobu. Pokud je vstup id existující osoby, vrací se její jméno jako string.
        /// </summary>
        public static bool TryParsePerson(string input, out IntOrString result, IPersonRepository personRepository)
        {
            // Each numeric input costs a repository lookup. A known id gives the person's sPerson
            // text, and an unknown id stays a number.
            if (int.TryParse(input, out int personId))
            {
                tPerson person = personRepository.GetById(personId);
                if (person != null)
                {
                    result = IntOrString.FromString(person.sPerson);
                    return true;
                }
                result = IntOrString.FromInt(personId);
                return true;
            }
            result = IntOrString.FromString(input);
            return true;
        }

        /// <summary>
        /// Parsuje string hodnotu.
        /// </summary>
        public static bool TryParseString(string input, out string result)
        {
            result = input;
            return true;
        }

        /// <summary>
        /// Binds the repository into a TryParseHandler so person parsing fits TrySetParsedValue's
        /// signature.
        /// </summary>
        public static TryParseHandler<IntOrString> CreateTryParsePerson(IPersonRepository personRepository)
            => (string input, out IntOrString result) => TryParsePerson(input, out result, personRepository);

        /// <summary>
        /// Parsuje double v invariantním formátu (InvariantCulture).
        /// </summary>
        public static bool TryParseInvariant(string input, out double result)
            => double.TryParse(input, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out result);

        /// <summary>
        /// Out parameters rule out Func, so this delegate is used; the two-parameter TryParse
        /// methods here match it.
        /// </summary>
        internal delegate bool TryParseHandler<T>(string input, out T result);
    }
}
