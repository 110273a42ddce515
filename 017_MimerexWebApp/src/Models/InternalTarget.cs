/*
 * Holds a named deadline and whether it was set: the parameterless constructor gives an unset
 * target with an empty name, and the other constructor marks it set.
 */
using System;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models
{
    public class InternalTarget
    {
        public string Name { get; set; }
        public CustomDateTimeModel Deadline { get; set; }
        public bool IsSet { get; set; }

        public InternalTarget()
        {
            Name = "";
            Deadline = new CustomDateTimeModel();
            IsSet = false;
        }

        public InternalTarget(string name, DateTime? deadline)
        {
            this.Name = name;
            this.Deadline = new CustomDateTimeModel(deadline, true);
            this.IsSet = true;
        }
    }
}
