using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.API.AM.Service.Interfaces
{
    public partial interface IObjectPropertyService
    {
        void Add(int objectId, int kindId, object? value, bool inheritable);
        bool HasObjectPropertyRight(int objectId, int kindId, int personId, PropertyRight.Right right);
    }
}

namespace Mimerex.API.AM.Service
{
    public partial class ObjectPropertyService
    {
        public void Add(int objectId, int kindId, object? value, bool inheritable)
        {
            Log.Trace("{ObjectId} {KindId} {Inheritable}", objectId, kindId, inheritable);
            objectPropertyRepository.AddUnify(objectId, kindId, inheritable);
            tblKind kind = objectPropertyKindRepository.GetByKindId(kindId);
            if (Write(currentPersonService.Get()?.iPersonId, objectId, kind, value, true))
            {
                objectPropertyRepository.UpdateCacheAfterValChanged(objectId, kindId);
            }
        }

        /// <summary>
        /// The modify rights check the object's own (not inherited, not scanner-locked) property;
        /// the others ask for the read right.
        /// </summary>
        public bool HasObjectPropertyRight(int objectId, int kindId, int personId, PropertyRight.Right right)
        {
            Log.Trace("{ObjectId} {KindId} {PersonId} {Right}", objectId, kindId, personId, right);
            if (right == PropertyRight.Right.ModifyProperty || right == PropertyRight.Right.Modify)
            {
                string propertiesTable = SqlHelpers.GetObjectPropertiesSelect(
                    objectPropertyRepository.GetTemplatePropertiesKindsFromObject(objectId), dbRepository.GetCultureInfo().LCID, true, false);
                return objectPropertyRightRepository.CanModify(objectId, kindId, personId, propertiesTable);
            }
            return objectPropertyRightRepository.CanRead(objectId, kindId, personId);
        }
    }
}
