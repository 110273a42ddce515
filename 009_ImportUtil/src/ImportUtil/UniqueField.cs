/*
 * Holds an id, a name, a column position and a global flag, all set through the constructor.
 */
namespace ImportUtil
{
	class UniqueField
    {
        public int ColPos;
        public string Name;
        public int id;

        public bool Global;

        public UniqueField(int _id, string name, int colPos, bool global)
        {
            Name = name;
            ColPos = colPos;
            Global = global;
            id = _id;
        }
    }
}
