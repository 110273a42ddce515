using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ProfileValue")]
    public partial class ProfileValue
    {
        public virtual bool Backup { get; set; }

        public virtual int? IntValue { get; set; }

        public virtual int PersonId { get; set; }

        public virtual string StringValue { get; set; }

        public virtual string ValueName { get; set; }
    }

    /// <summary>
    /// Static entry points; calls resolve IProfileValueService through ActionInvoker.
    /// </summary>
    public partial class ProfileValue
    {
        public static ProfileValue Get(int personId, string valueName, bool backup = false)
        {
            return ActionInvoker<IProfileValueService>.InvokeAction(service => service.Get(personId, valueName, backup));
        }

        public static void InsertOrUpdate(int personId, string valueName, string stringValue, int? intValue, bool backup = false)
        {
            ActionInvoker<IProfileValueService>.InvokeAction(service => service.InsertOrUpdate(personId, valueName, stringValue, intValue, backup));
        }

        /// <summary>Parameters that are null are not used as filters.</summary>
        public static void Delete(string valueName, string stringValue = null, int? personId = null, int? intValue = null, bool backup = false)
        {
            ActionInvoker<IProfileValueService>.InvokeAction(service => service.Delete(valueName, stringValue, personId, intValue, backup));
        }
    }
}
