/*
 * Holds an object id with hidden and discarded flags for a computer.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Model.Detection
{
    public class Computer
    {
        public int ObjectId { get; set; }
        public bool Hidden { get; set; }
        public bool Discarded { get; set; }
    }
}
