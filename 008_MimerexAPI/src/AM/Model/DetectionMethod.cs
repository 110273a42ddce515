/*
 * Detection method types: None is 0 and the named methods start at 4, which leaves 1 to 3 unnamed.
 */
using System;

namespace Mimerex.API.AM.Model
{
    public static class DetectionMethod
    {
        public enum Type
        {
            None = 0,
            Manual = 4,
            Auto = 5,
            Ssh = 6,
            Autonomous = 7,
            MSSccm = 8,
        }
    }
}
