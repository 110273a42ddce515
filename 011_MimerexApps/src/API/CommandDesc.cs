/*
 * Describes a command by id, name, display position and optional icon. Equality and hashing cover
 * id, name and position, so two descriptors built separately compare as equal. The parameterless
 * constructor sets an empty name and leaves the icon null.
 */
using System.Collections.Generic;

namespace Mimerex.Apps.API
{
    public class CommandDesc
    {
        public int id;
        public string name;
        public int position;
        public string? icon;

        public int Id { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }
        public string? Icon { get => icon; set => icon = value; }
        public int Position { get => position; set => position = value; }

        public CommandDesc()
        {
            id = 0;
            name = "";
            position = 0;
        }

        public CommandDesc(int id, string name, int position)
        {
            this.id = id;
            this.name = name;
            this.position = position;
        }

        public CommandDesc(int id, string name, int position, string icon)
        {
            this.id = id;
            this.name = name;
            this.position = position;
            this.icon = icon;
        }

        /// <summary>
        /// The icon is left out of the comparison, so two descriptors that differ only in icon are
        /// equal. Anything that is not a CommandDesc, including null, is unequal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            CommandDesc? o = obj as CommandDesc;
            if (o == null)
                return false;

            return (this.id == o.id && this.name == o.name && this.position == o.position);
        }

        public override int GetHashCode()
        {
            // The hash mixes the same three fields as Equals and leaves out the icon, so equal
            // descriptors always hash alike. The default string comparer gives a null name a hash
            // too.
            return (((unchecked(-219767104 * -1521134295) + id.GetHashCode()) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(name)) * -1521134295 + position.GetHashCode());
        }

    }
}
