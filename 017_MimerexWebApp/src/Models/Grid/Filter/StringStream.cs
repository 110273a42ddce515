/*
 * Gives a movable read cursor over a string with bounds-safe reads: Current and Peek return
 * NotValid past the end instead of throwing. The copy constructor takes the same text and
 * position, so the copy can move on its own.
 */
namespace Mimerex.WebApp.Models.Grid.Filter
{
    public class StringStream
    {
        public const char NotValid = '\0';

        private string _value;

        public StringStream(string value)
        {
            _value = value;
            Index = 0;
        }

        public StringStream(StringStream orig)
        {
            _value = orig._value;
            Index = orig.Index;
        }

        public int Index { get; private set; }

        public char Current
        {
            get
            {
                if (Index >= _value.Length)
                    return StringStream.NotValid;
                return _value[Index];
            }
        }

        public char Peek
        {
            get
            {
                int next = Index + 1;
                if (next >= _value.Length)
                    return StringStream.NotValid;
                return _value[next];
            }
        }

        public string Rest
        {
            get
            {
                return _value.Substring(this.Index);
            }
        }

        /// <summary>
        /// moves forward 1 character, returns true if still in bounds
        /// </summary>
        public bool Move()
        {
            return Move(1);
        }

        /// <summary>
        /// moves forward x characters, returns true if still in bounds
        /// </summary>
        public bool Move(int number)
        {
            // The index is clamped to the length, and landing exactly on the end also returns
            // false: with length 3 at Index 2, Move(1) sets Index 3 and returns false.
            int index = Index + number;
            bool valid = true;
            if (index >= _value.Length)
            {
                index = _value.Length;
                valid = false;
            }
            Index = index;

            return valid;
        }

        public bool Valid
        {
            get
            {
                return Index < _value.Length;
            }
        }

        public string Substring(int start, int length)
        {
            // The length is cut to the characters left: on "abc", Substring(1, 5) returns "bc".
            int left = System.Math.Max(0, _value.Length - start);
            return _value.Substring(start, System.Math.Min(length, left));
        }

        public void SetIndex(int index)
        {
            Index = index;
        }
    }
}
