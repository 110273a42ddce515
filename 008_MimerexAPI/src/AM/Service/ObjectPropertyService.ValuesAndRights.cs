/*
 * Adds value writes and right checks to the object property service, declared on the partial
 * interface and implemented in the partial class. UpdateValues and Add resolve a kind, write it
 * through Write and refresh the object's cache only when Write returns true. BulkUpdate narrows
 * the ids by existence and by HasObjectPropertyRight before passing the rest to
 * BulkUpdateProperty. HasObjectPropertyRight builds a properties table from template kinds for
 * modify checks, while read checks go straight to the repository.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.API.AM.Service.Interfaces
{
    public partial interface IObjectPropertyService
    {
        void UpdateValues(int personId, int objectId, IDictionary<string, object?> properties, bool saveHistory = true, bool saveAuditTrail = true);

        void Add(int objectId, int kindId, object? value, bool inheritable);
        bool HasObjectPropertyRight(int objectId, int kindId, int personId, PropertyRight.Right right);
        IEnumerable<tblKindValue> GetPossibleValues(Property prop);
        PropertyBulkUpdateResult BulkUpdate(int personId, IEnumerable<int> objectIds, int kindId, object? value, bool raiseError = false, bool updateOnlyIfExists = false);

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
            // Names are handled in dictionary order, and a missing kind throws before later names
            // are touched.
            foreach (var (name, value) in properties)
            {
                // The name is lowered before lookup and the first match is taken, so when several
                // kinds share a name only the first is written.
                tblKind kind = objectPropertyKindRepository.GetByName(name.ToLower()).FirstOrDefault()
                    ?? throw new MissingPropertyException("Property " + name + " was not found.");
                // The audit entry is logged before the write, so it is recorded even when Write
                // then returns false.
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
                // Write's result gates the cache refresh for this kind only.
                if (Write(personId, objectId, kind, value, saveHistory))
                {
                    objectPropertyRepository.UpdateCacheAfterValChanged(objectId, kind.intKindId);
                }
            }
        }

        public void Add(int objectId, int kindId, object? value, bool inheritable)
        {
            Log.Trace("{ObjectId} {KindId} {Inheritable}", objectId, kindId, inheritable);
            // The property is added to the object before its value is written. Write runs as the
            // current person, whose id is null when Get returns null, and saveHistory is always
            // true here.
            objectPropertyRepository.AddUnify(objectId, kindId, inheritable);
            tblKind kind = objectPropertyKindRepository.GetByKindId(kindId);
            if (Write(currentPersonService.Get()?.iPersonId, objectId, kind, value, true))
            {
                objectPropertyRepository.UpdateCacheAfterValChanged(objectId, kindId);
            }
        }

        /// <summary>
        /// The objects without the property (when only existing ones are written) and the objects
        /// the person lacks the modify right on are left out and reported; the rest are written
        /// through <see cref="BulkUpdateProperty"/>.
        /// </summary>
        public PropertyBulkUpdateResult BulkUpdate(int personId, IEnumerable<int> objectIds, int kindId, object? value, bool raiseError = false, bool updateOnlyIfExists = false)
        {
            Log.Trace("{PersonId} {KindId} {UpdateOnlyIfExists}", personId, kindId, updateOnlyIfExists);
            var result = new PropertyBulkUpdateResult();
            // Duplicates are dropped first, so each id is checked and written once; for example,
            // ids 5, 5, 7 become 5, 7.
            List<int> ids = objectIds.Distinct().ToList();
            if (updateOnlyIfExists)
            {
                tblKind kind = objectPropertyKindRepository.GetByKindId(kindId);
                string propertiesTable = SqlHelpers.GetObjectPropertiesSelect([kind], dbRepository.GetCultureInfo().LCID, false, true);
                // The ids go to the repository as one comma-separated string, so 5 and 7 become
                // "5,7", and repeated rows collapse in the set.
                HashSet<int> withProperty = objectPropertyRepository.LoadByNameForObjects(kind, string.Join(",", ids), propertiesTable).Select(p => p.ObjectId).ToHashSet();
                // Example: for ids 5 and 7 where only 7 has the property, MissingPropertyObjectIds
                // is [5] and ids becomes [7]. Without updateOnlyIfExists this list is left unset.
                result.MissingPropertyObjectIds = ids.Where(id => !withProperty.Contains(id)).ToList();
                ids = ids.Where(withProperty.Contains).ToList();
            }
            // Each remaining id gets its own Modify check. This runs after the existence filter,
            // so an id lands in at most one of the two lists.
            result.UnauthorizedObjectIds = ids.Where(id => !HasObjectPropertyRight(id, kindId, personId, PropertyRight.Right.Modify)).ToList();
            ids = ids.Except(result.UnauthorizedObjectIds).ToList();
            // When every id was filtered out, BulkUpdateProperty is not called and the result
            // carries only the filtered lists.
            if (ids.Count > 0)
            {
                // updateOnlyIfExists goes in as false because existence was already handled above,
                // and raiseError is passed on as given.
                BulkUpdateProperty(personId, ids, kindId, value, raiseError, false);
            }
            return result;
        }

        public IEnumerable<tblKindValue> GetPossibleValues(Property prop)
        {
            Log.Trace("{KindId} {ValueKindId} {SampleString}", prop.KindId, prop.ValueKindId, prop.SampleString);
            // Values come from the value kind when one is set, else from the property's own kind.
            // A null or empty sample returns all of them; otherwise a contains match applies, in
            // which % or _ in the sample act as wildcards. Rows are ordered by text.
            return objectPropertyRepository.GetPossibleValues(@"
                select kv.*
                from tblKindValue kv
                where kv.lintKindId = isnull(@valueKindId, @kindId)
                    and (@sampleString is null or @sampleString = '' or kv.txtValue like N'%' + @sampleString + N'%')
                order by kv.txtValue", prop);
        }

        /// <summary>
        /// The modify rights check the object's own (not inherited, not scanner-locked) property;
        /// the others ask for the read right.
        /// </summary>
        public bool HasObjectPropertyRight(int objectId, int kindId, int personId, PropertyRight.Right right)
        {
            Log.Trace("{ObjectId} {KindId} {PersonId} {Right}", objectId, kindId, personId, right);
            // ModifyProperty and Modify take the modify path, and every other right falls through
            // to CanRead.
            if (right == PropertyRight.Right.ModifyProperty || right == PropertyRight.Right.Modify)
            {
                // The table is built from the object's template kinds with the database culture's
                // LCID. Its flags are true, false here, against false, true in BulkUpdate.
                string propertiesTable = SqlHelpers.GetObjectPropertiesSelect(
                    objectPropertyRepository.GetTemplatePropertiesKindsFromObject(objectId), dbRepository.GetCultureInfo().LCID, true, false);
                return objectPropertyRightRepository.CanModify(objectId, kindId, personId, propertiesTable);
            }
            return objectPropertyRightRepository.CanRead(objectId, kindId, personId);
        }

    }
}
