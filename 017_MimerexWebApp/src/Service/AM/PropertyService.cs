/*
 * Reads, adds, edits and removes a property (kind) value on an object and keeps related data in
 * step: the object type's name template, computed custom columns, search data and the kind's
 * value-check settings with its required classes. Add, Edit and Remove run their writes inside one
 * transaction taken from ConnectionScope. For responsible-user kinds, Edit and Remove read the old
 * responsible users before that transaction and pass them to a check after commit. EditCommon
 * holds the shared rule that moves an object's class in or out of the kind's required classes from
 * the mandatory flag. GetPropertiesTable builds a SQL select from the object's property
 * definitions and the current person's locale, and that select is passed into most repository
 * reads here.
 */
using System;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.PropertyDefinitions;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using System.Linq;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Infrastructure.Exceptions;
using System.Collections.Generic;
using static Mimerex.API.Common.Model.Database.tblKind;

namespace Mimerex.WebApp.Service.AM
{
    public class PropertyService : IPropertyService    
    {
        /// <summary>
        /// Dependencies are set once in the constructor and no member here reassigns them.
        /// </summary>
        private IPropertyRepository propertyRepository;
        private IPropertyDefinitionService propertyDefinitionService;
        private IObjectService objectService;
        private IKindRepository kindRepository;
        private IObjectTypeRepository objectTypeRepository;
        private IObjectRepository objectRepository;

        public PropertyService
        (
            IPropertyRepository propertyRepository
            ,IPropertyDefinitionService propertyDefinitionService
            ,IObjectService objectService
            ,IKindRepository kindRepository
            ,IObjectTypeRepository objectTypeRepository
            ,IObjectRepository objectRepository
        ) {
            this.propertyRepository = propertyRepository;
            this.propertyDefinitionService = propertyDefinitionService;
            this.objectService = objectService;
            this.kindRepository = kindRepository;
            this.objectTypeRepository = objectTypeRepository;
            this.objectRepository = objectRepository;
        }

        public ObjectProperty Get(int objectId, int kindId, string propertyColumnName) 
        {
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(objectId, nameof(objectId));
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(kindId, nameof(kindId));

            // The properties select is built for this single object id with useWhereCondition on.
            // propertyColumnName is passed through without a check.
            return propertyRepository.Get(objectId, kindId, propertyColumnName, GetPropertiesTable(objectId, true));
        }
        
        /// <summary>
        /// Pokud neznáš hodnotu sloupce z tblKind
        /// </summary>
        public ObjectProperty Get(int objectId, int kindId)
        {
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(objectId, nameof(objectId));
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(kindId, nameof(kindId));

            // The definition is looked up only to get its ColumnName, which the other overload
            // takes from the caller.
            var kind = propertyDefinitionService.GetById(kindId, 0);
            
            return propertyRepository.Get(objectId, kindId, kind.ColumnName, GetPropertiesTable(objectId, true));
        }        

        /// <summary>
        /// Delete property on object
        /// </summary>
        public void Remove(int objectId, int kindId, bool forceRemove) 
        {
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(objectId, nameof(objectId));
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(kindId, nameof(kindId));

            // obj supplies lintClassId, which drives the in-use check, the template object list
            // and the object type lookup below.
            var obj = objectService.GetByIdOrNotExists(objectId);
            var kind = propertyDefinitionService.GetById(kindId, 0);

            // Unless forceRemove is set, removal is refused when this kind holds a value on any
            // object of the class. The throw comes before the transaction opens, so nothing is
            // written.
            if (!forceRemove && propertyRepository.IsPropertyFilledOnAnyObject(kindId, obj.lintClassId))
            {
                throw new PropertyInUseException(String.Empty);
            }

            // For other kinds this list stays empty, and the after-commit check is skipped by the
            // same kind-code test.
            var oldUsersBeforeDelete = new List<ResponsibleUserModel>();
            if (kind.intKindCode == (int)KindCode.ResponsibleUser)
            {
                // Responsible users are read before any write, while the values still exist, so
                // the check after commit can compare against them.
                var objectIds = objectRepository.GetObjectIdsOfTemplate(obj.lintClassId);
                oldUsersBeforeDelete = Mimerex.API.AM.ObjectProperty.GetOldResponsibleUsers(objectIds).ToList();
            }

            // Every write from the log entry to the value-check update shares this transaction; an
            // exception before CommitTransaction means commit is never reached.
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                // The removal is logged before the value is cleared, with the kind's data type and
                // the current person.
                propertyRepository.LogRemove(objectId, kindId, kind.KindDataTypeId, PersonPrincipal.CurrentPersonId);

                propertyRepository.Update(PersonPrincipal.CurrentPersonId, objectId, kindId, null);

                propertyRepository.RemoveUnify(objectId, kindId);

                var ot = objectTypeRepository.GetById(obj.lintClassId);
                // If the type's name template refers to this column, Replace drops every
                // occurrence of that variable, and the type is saved again with its id, name and
                // icon unchanged.
                if (!string.IsNullOrEmpty(ot.ObjectNameTemplate) && ot.ObjectNameTemplate.Contains(ObjectTemplateNameVariable.FullString(kind.ColumnName)))
                {
                    var newTemplate = ot.ObjectNameTemplate.Replace(ObjectTemplateNameVariable.FullString(kind.ColumnName), string.Empty);
                    Mimerex.API.AM.ObjectType.Edit(ot.TypeId, ot.Name, ot.IconId, newTemplate);
                }

                //Aktualizace custových sloupců (spocitany sloupec ze sablony)
                propertyRepository.spUpdateNodeCust_TemplateProp(kindId);

                propertyRepository.UpdateNodeSearch(default, obj.lintClassId);


                //Aktualizace KindValueCheckType a pole KindClasses
                PropertyDefinitionValueCheckModel oldKind = new PropertyDefinitionValueCheckModel(kindId);
                // The value check is loaded fresh by kindId. The object's class is taken out of
                // the required classes only when the check type is SomeRequired and the list
                // contains that class.
                if (oldKind.RequiredClasses != null && oldKind.ValueCheckType == KindValueCheckType.SomeRequired && oldKind.RequiredClassesIds.Contains(obj.lintClassId))
                {
                    var requiredIds = oldKind.RequiredClassesIds.ToList();
                    requiredIds.Remove(obj.lintClassId);
                    oldKind.RequiredClassesIds = requiredIds;
                }
                // UpdateValueCheck runs whether or not the required classes changed.
                propertyDefinitionService.UpdateValueCheck(oldKind);

                scope.CommitTransaction();
            }

            // Runs after commit, using the users captured before the transaction.
            if (kind.intKindCode == (int)KindCode.ResponsibleUser)
            {
				Mimerex.API.AM.ObjectProperty.CheckForAssignedAndReturnedAsset(oldUsersBeforeDelete, PersonPrincipal.CurrentPersonId);
			}
        }        
        

        public void Edit(int objectId, int kindId, object value, bool inheritable, bool mandatory)
        {
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(objectId, nameof(objectId));
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(kindId, nameof(kindId));

            var editedObj = objectService.GetByIdOrNotExists(objectId);
            var kind = propertyDefinitionService.GetById(kindId, 0);
            // The stored property is read first so the new inheritable flag and value can be
            // compared with what is saved.
            var nodeProp = propertyRepository.Get(objectId, kindId, kind.ColumnName, GetPropertiesTable(objectId, true));
            
            bool inheritableChanged = nodeProp.Inheritable != inheritable;
            bool valueChanged = nodeProp.Value != value;

            // The flag is set on the in-memory nodeProp before ChangeInheritable receives it.
            nodeProp.Inheritable = inheritable;

            var oldUsersBeforeDelete = new List<ResponsibleUserModel>();
            if (kind.intKindCode == (int)KindCode.ResponsibleUser)
            {
                var objectIds = objectRepository.GetObjectIdsOfTemplate(editedObj.lintClassId);
                oldUsersBeforeDelete = Mimerex.API.AM.ObjectProperty.GetOldResponsibleUsers(objectIds).ToList();
            }

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                if (inheritableChanged) 
                {
                    propertyRepository.ChangeInheritable(nodeProp, inheritable);
                }

                // The API update takes values keyed by the kind's txtName, so this dictionary
                // holds one entry for the edited kind.
                Dictionary<string, object> propsValues = new Dictionary<string, object> 
                { 
                { kind.txtName, value }
                };
                Mimerex.API.AM.ObjectProperty.Update(
                    PersonPrincipal.CurrentPersonId,
                    nodeProp.ObjectId,
                    propsValues, false, true);

                var obj = objectService.GetByIdOrNotExists(objectId);
                // The object's type is fetched to see whether its name template uses this column.
                var ot = objectTypeRepository.GetById(obj.lintClassId);
                
                // Names are recalculated only when the template references this column and the
                // value changed.
                if (!string.IsNullOrEmpty(ot.ObjectNameTemplate) && ot.ObjectNameTemplate.Contains(ObjectTemplateNameVariable.FullString(kind.ColumnName)) && valueChanged)
                {
                    propertyRepository.RecalcNameOrder_Type(nodeProp.ObjectId);
                }

                // Computed custom columns are refreshed when either the inheritable flag or the
                // value changed.
                if (inheritableChanged || valueChanged)
                {
                    propertyRepository.spUpdateNodeCust_TemplateProp(nodeProp.KindId);
                }
                
                // EditCommon runs inside the same transaction, so the required-class change
                // commits together with the value.
                EditCommon(nodeProp.ObjectId, nodeProp.KindId, mandatory);

                scope.CommitTransaction();
            }
            if (kind.intKindCode == (int)KindCode.ResponsibleUser)
            {
				Mimerex.API.AM.ObjectProperty.CheckForAssignedAndReturnedAsset(oldUsersBeforeDelete, PersonPrincipal.CurrentPersonId);
            }
        }

        /// <summary>
        /// Unlike Edit and Remove, Add checks no ids and does no responsible-user check; it writes
        /// the value and applies the mandatory rule in one transaction.
        /// </summary>
        public void Add(int objectId, int kindId, object value, bool inheritable, bool mandatory)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                
                Mimerex.API.AM.ObjectProperty.Add(objectId, kindId, value, inheritable);
                EditCommon(objectId, kindId, mandatory);
                
                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Example: a SomeRequired kind with required classes {3, 5} and an object of class 5 with
        /// mandatory false gives {3} and stays SomeRequired; with {5} alone the list empties and
        /// the type becomes Optional. With mandatory true and a null list, the list becomes {5}.
        /// </summary>
        private void EditCommon(int objectId, int kindId, bool mandatory)
        {
            PropertyDefinitionValueCheckModel valueCheck = new PropertyDefinitionValueCheckModel(kindId);

            bool valueCheckChanged = false;
            
            // An AllRequired kind is left untouched whatever mandatory says.
            if (valueCheck.ValueCheckType != KindValueCheckType.AllRequired)
            {
                var templateObject = objectService.GetByIdOrNotExists(objectId);
                
                if (mandatory)
                {
                    valueCheck.ValueCheckType = KindValueCheckType.SomeRequired;

                    if (valueCheck.RequiredClassesIds == null)
                    {                        
                        valueCheck.RequiredClassesIds = new List<int> { templateObject.lintClassId };
                        valueCheckChanged = true;
                    }
                    else if (!valueCheck.RequiredClassesIds.Contains(templateObject.lintClassId))
                    {
                        var ids = valueCheck.RequiredClassesIds.ToList();
                        ids.Add(templateObject.lintClassId);
                        valueCheck.RequiredClassesIds = ids;

                        valueCheckChanged = true;
                    }
                }
                else if (valueCheck.ValueCheckType == KindValueCheckType.SomeRequired && valueCheck.RequiredClassesIds.Contains(templateObject.lintClassId))
                {
                    // Where returns a lazy sequence; Any below evaluates it to decide whether any
                    // class is still required.
                    valueCheck.RequiredClassesIds = valueCheck.RequiredClassesIds.Where(x => x != templateObject.lintClassId);

                    if (!valueCheck.RequiredClassesIds.Any())
                    {
                        valueCheck.ValueCheckType = KindValueCheckType.Optional;
                    }

                    valueCheckChanged = true;
                }
            }
            
            // The value check is saved only when the required-class list was changed.
            if (valueCheckChanged)
            {
                propertyDefinitionService.UpdateValueCheck(valueCheck);
            }
        }
        
        public bool IsMandatoryOnObject(int kindId, int objectId)
        {
            if (kindId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter kindId must be greater than 0");
            }

            if (objectId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter objectId must be greater than 0");
            }

            return kindRepository.IsMandatoryOnObject(kindId, objectId);
        }

        /// <summary>
        /// Null, empty or whitespace input is rejected. GetPropertiesTable goes through here, so
        /// the string-based reads fail on blank ids as well.
        /// </summary>
        public IEnumerable<tblKind> GetObjectProperties(string objectIds)
        {
            if (string.IsNullOrWhiteSpace(objectIds))
            {
                throw new ArgumentException("Parameter objectIds cannot be null or empty.", nameof(objectIds));
            }

            return propertyRepository.GetForObjects(objectIds);
        }

        /// <summary>
        /// <see cref="Mimerex.WebApp.Service.AM.Interfaces.IPropertyService.GetAssetPropertiesList" />
        /// </summary>
        public IEnumerable<NodeProperty> GetAssetPropertiesList(int id, int personId, int localeId, bool isAmAdmin)
        {
            // Only id is checked; personId, localeId and isAmAdmin are passed through as given.
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(id, nameof(id));
            
            return propertyRepository.GetAssetPropertiesList(id, personId, localeId, isAmAdmin);   
        }

        public IEnumerable<dynamic> GetCommonProperties(string objectIds, string query, int localeId = 0)
        {
            // A localeId of 0 selects the database default locale. The properties select still
            // uses the current person's locale.
            if (localeId == 0)
            {
                localeId = tLocale.GetDefaultDbLocaleId();
            }
            // The select is built without the where condition and with the join condition.
            return kindRepository.GetCommonProperties(objectIds, query, localeId, GetPropertiesTable(objectIds, false, true));
        }

        public IEnumerable<dynamic> GetDistinctProperties(string objectIds, string query, IEnumerable<int> excludeKindIds, int localeId = 0)
        {
            if (localeId == 0)
            {
                localeId = tLocale.GetDefaultDbLocaleId();
            }
            return kindRepository.GetDistinctProperties(objectIds, query, excludeKindIds, localeId, GetPropertiesTable(objectIds, false, true));
        }

        public string GetPropertiesTable(int objectId, bool useWhereCondition, bool useJoinCondition = false) {
            // The id becomes a string so both overloads share one path.
            return GetPropertiesTable(objectId.ToString(), useWhereCondition, useJoinCondition);
        }

        public string GetPropertiesTable(string objectIds, bool useWhereCondition, bool useJoinCondition = false)
        {
            var properties = GetObjectProperties(objectIds);
            // The select is built from the definitions found for the given ids and the current
            // person's locale.
            return SqlHelpers.GetObjectPropertiesSelect(properties, PersonPrincipal.CurrentPerson.LocaleId(), useWhereCondition, useJoinCondition);
        }
    }
}
