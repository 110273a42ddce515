using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Service.Interfaces
{
    public partial interface IObjectPropertyService
    {
        void UpdateValues(int personId, int objectId, IDictionary<string, object?> properties, bool saveHistory = true, bool saveAuditTrail = true);
    }
}

namespace Mimerex.API.AM.Service
{
    public partial class ObjectPropertyService
    {
        /// <summary>
        /// <see cref="UpdateValue"/> for kinds named by their non-localized name, as the given person.
        /// </summary>
        public void UpdateValues(int personId, int objectId, IDictionary<string, object?> properties, bool saveHistory = true, bool saveAuditTrail = true)
        {
            foreach (var (name, value) in properties)
            {
                tblKind kind = objectPropertyKindRepository.GetByName(name.ToLower()).FirstOrDefault()
                    ?? throw new MissingPropertyException("Property " + name + " was not found.");
                if (saveAuditTrail)
                {
                    objectPropertyRepository.LogChange(new Property
                    {
                        ObjectId = objectId,
                        KindId = kind.intKindId,
                        Name = kind.txtName,
                        ColumnName = kind.ColumnName,
                        KindDataType = (Kind.DataType)kind.KindDataTypeId,
                        Value = value
                    }, personId);
                }
                if (Write(personId, objectId, kind, value, saveHistory))
                {
                    objectPropertyRepository.UpdateCacheAfterValChanged(objectId, kind.intKindId);
                }
            }
        }
    }
}
