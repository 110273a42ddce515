/*
 * An audit row of a change to a group's rights on a class or an object. Each value sits next to
 * its previous one (Old). There is no key, so Dapper.Contrib can insert rows but not get, update
 * or delete them.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NodeRightLog")]
    public partial class NodeRightLog
    {
        public virtual string Class { get; set; }

        public virtual string ClassOld { get; set; }

        /// <summary>
        /// The right flags are nullable bools, so each can hold null besides true and false, before
        /// and after the change.
        /// </summary>
        public virtual bool? Create { get; set; }

        public virtual bool? CreateOld { get; set; }

        public virtual bool? Delete { get; set; }

        public virtual bool? DeleteOld { get; set; }

        public virtual string Group { get; set; }

        /// <summary>
        /// The people involved are stored as text (ModifiedBy, User), not as ids.
        /// </summary>
        public virtual string ModifiedBy { get; set; }

        public virtual bool? Move { get; set; }

        public virtual bool? MoveOld { get; set; }

        public virtual string Object { get; set; }

        public virtual string ObjectOld { get; set; }

        public virtual bool? Read { get; set; }

        public virtual bool? ReadOld { get; set; }

        public virtual bool? Recursive { get; set; }

        public virtual bool? RecursiveOld { get; set; }

        public virtual DateTime TimeStamp { get; set; }

        public virtual string User { get; set; }

        public virtual bool? Write { get; set; }

        public virtual bool? WriteOld { get; set; }
    }
}
