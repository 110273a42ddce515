/*
 * Extends the tblClass record with one flag, HasTemplateIntuneDeviceProperty, which defaults to
 * false.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Models.Intune
{
    internal class ObjectTypeInfo: tblClass
    {
        public ObjectTypeInfo()
        {
        }

        public bool HasTemplateIntuneDeviceProperty { get; set; }
    }
}
