/*
 * Exports selected object nodes, with their classes, property kinds, value lists, icons and
 * localizations, to an XML document, and imports such a document either for real or as a dry run
 * that only records what would happen. Export walks each selected node and, when asked, its
 * subtree, then gathers the classes used and the template property kinds of those classes, widened
 * to every kind on a value-list chain so referenced names can be resolved later. Import first
 * checks the document's locale and model version, then inside one transaction resolves or creates
 * property kinds, then classes, then the object tree. Ids resolved in each step are written back
 * onto the XML model objects, which later steps read. Each decision is recorded on the
 * ImportViewModel, and the transaction is committed only when the action is Import.
 */
using System.Globalization;
using System.Xml.Serialization;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.XmlExport;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Mappers;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using ClassXmlModel = Mimerex.API.AM.Model.XmlExport.ClassXmlModel;

namespace Mimerex.API.AM.Service;

public class XmlExportImportObjectsService : ServiceBase, IXmlExportImportObjectsService
{
    /// <summary>
    /// Class id compared with an imported template's class to decide whether a parentless template
    /// is moved under the special template node in ImportObjectsRec.
    /// </summary>
    private const int ObjectTemplatesClassId = 3;
    /// <summary>
    /// Value behavior id for which UniqueValueExists skips the uniqueness check.
    /// </summary>
    private const int TagKindValueBehaviorId = 4;

    private readonly IDbRepository dbRepository;
    private readonly IObjectRepository objectRepository;
    private readonly IObjectClassRepository objectClassRepository;
    private readonly IObjectPropertyRepository objectPropertyRepository;
    private readonly IObjectPropertyKindRepository objectPropertyKindRepository;
    private readonly IObjectPropertyKindValueRepository objectPropertyKindValueRepository;
    private readonly IIconRepository iconRepository;
    private readonly ILocalizationRepository localizationRepository;
    private readonly ICurrentPersonService currentPersonService;
    private readonly IObjectPropertyService objectPropertyService;
    /// <summary>
    /// Supplies the connection scope whose transaction wraps the whole import in PerformImport.
    /// </summary>
    private readonly IDbContext dbContext;

    public XmlExportImportObjectsService(IDbRepository dbRepository,
        IObjectRepository objectRepository,
        IObjectClassRepository objectClassRepository,
        IObjectPropertyRepository objectPropertyRepository,
        IObjectPropertyKindRepository objectPropertyKindRepository,
        IObjectPropertyKindValueRepository objectPropertyKindValueRepository,
        IIconRepository iconRepository,
        ILocalizationRepository localizationRepository,
        ICurrentPersonService currentPersonService,
        IObjectPropertyService objectPropertyService,
        IDbContext dbContext)
    {
        this.dbRepository = dbRepository;
        this.objectRepository = objectRepository;
        this.objectClassRepository = objectClassRepository;
        this.objectPropertyRepository = objectPropertyRepository;
        this.objectPropertyKindRepository = objectPropertyKindRepository;
        this.objectPropertyKindValueRepository = objectPropertyKindValueRepository;
        this.iconRepository = iconRepository;
        this.localizationRepository = localizationRepository;
        this.currentPersonService = currentPersonService;
        this.objectPropertyService = objectPropertyService;
        this.dbContext = dbContext;
    }

    /// <summary>
    /// Builds the export model and serializes it with XmlSerializer into a new MemoryStream, which
    /// the caller receives and owns.
    /// </summary>
    public MemoryStream Export(List<int> objectIds, bool includeSubtree)
    {
        Log.Trace("{IncludeSubtree}", includeSubtree);

        ExportRootXmlModel exportModel = GetExportedObjectsModel(objectIds, includeSubtree);

        XmlSerializer serializer = new(typeof(ExportRootXmlModel));
        MemoryStream stream = new();

        serializer.Serialize(stream, exportModel);
        // Rewinds the stream so the caller reads the XML from the start; without this, reading
        // would begin at the end and return nothing.
        stream.Seek(0, SeekOrigin.Begin);

        return stream;
    }

    /// <summary>
    /// Runs the full import path with Action set to Import, so rows are created and the transaction
    /// is committed; the returned view model holds the items recorded for icons, properties,
    /// classes and objects.
    /// </summary>
    public ImportViewModel Import(ExportRootXmlModel data, int? parentId, bool isTemplates)
    {
        Log.Trace("{ParentId} {IsTemplates}", parentId, isTemplates);
        ImportViewModel viewModel = new()
        {
            IsTemplates = isTemplates,
            Action = ImportAction.Import
        };

        PerformImport(data, parentId, viewModel);

        return viewModel;
    }

    /// <summary>
    /// Runs the same path as Import but with Action set to Validate: lookups still run and items
    /// are still recorded, but creation steps return early and the transaction is not committed.
    /// </summary>
    public ImportViewModel ValidateImport(ExportRootXmlModel data, int? parentId, bool isTemplates)
    {
        Log.Trace("{ParentId} {IsTemplates}", parentId, isTemplates);
        ImportViewModel viewModel = new()
        {
            IsTemplates = isTemplates,
            Action = ImportAction.Validate
        };

        PerformImport(data, parentId, viewModel);

        return viewModel;
    }

    /// <summary>
    /// Order matters: properties first so kind ids exist for classes to attach, classes next so
    /// objects can take their ClassId, objects last.
    /// </summary>
    private void PerformImport(ExportRootXmlModel exportModel, int? parentId, ImportViewModel importViewModel)
    {
        ExportDataXmlModel data = exportModel.Data;

        // Validate fills and returns the same ImportViewModel instance it is given, so a failed
        // locale or version check ends the import before any database work and the caller sees
        // IsValid false.
        ImportViewModel validationViewModel = Validate(exportModel, importViewModel, true);
        if (!validationViewModel.IsValid)
        {
            return;
        }

        validationViewModel.ParentTemplateId = parentId;

        if (validationViewModel.IsValid)
        {
            // All three steps share one transaction. In Validate mode CommitTransaction is not
            // reached, so nothing written inside the scope is committed.
            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                ImportOrValidateProperties(data.Properties, data.PropertyValueLists, importViewModel);
                ImportOrValidateClasses(data.Classes, data.Properties, importViewModel);
                ImportOrValidateObjects(exportModel.Data, parentId, importViewModel);

                if (importViewModel.Action == ImportAction.Import)
                {
                    scope.CommitTransaction();
                }
            }
        }
    }

    /// <summary>
    /// Matches each XML class to an existing class by name or, in Import mode, creates it; the
    /// resolved id goes to xmlClass.ClassId for ImportObjectsRec and SetIcons. In Validate mode a
    /// new class keeps a null ClassId.
    /// </summary>
    private void ImportOrValidateClasses(IEnumerable<ClassXmlModel> classes, IEnumerable<PropertyXmlModel> properties,
        ImportViewModel importViewModel)
    {
        foreach (ClassXmlModel xmlClass in classes)
        {
            // The icon is resolved before the class check so its item is recorded for existing
            // classes too; 0 means no icon, or a new icon in Validate mode.
            int iconId = ImportIcon(xmlClass.Icon, importViewModel);

            // Ensures Icon is non-null, since both branches below and SetIcons dereference it.
            xmlClass.Icon ??= new IconXmlModel { intIconId = iconId };

            tblClass? existingClass = objectClassRepository.GetByName(xmlClass.Name);

            if (existingClass != null)
            {
                importViewModel.AddItem(xmlClass.Name, PrintType.ObjectTypeAlreadyExists);
                // An existing class keeps its current default template id, so
                // SetDefaultTemplateIfNotExists leaves it alone unless that id is null.
                xmlClass.ClassId = existingClass.intClassId;
                xmlClass.DefaultObjectTemplateNodeId = existingClass.DefaultObjectTemplateNodeId;
                // For an existing class the resolved id goes to intIconId, which SetIcons reads
                // when IsNew is false.
                xmlClass.Icon.intIconId = iconId;
            }
            else
            {
                importViewModel.AddItem(xmlClass.Name, PrintType.ValidClass);
                if (importViewModel.Action == ImportAction.Validate)
                {
                    continue;
                }

                // New classes start with the special template object as their default template
                // node, or null when that object is not found.
                int? specTemplateId = objectRepository
                    .GetSpecialObjectByClassId(ObjectClass.Code.SpecObjTemplate)?.intNodeId;

                tblClass tblClassData = new()
                {
                    DefaultObjectTemplateNodeId = specTemplateId,
                    bComputer = xmlClass.IsComputer,
                    ObjectNameTemplate = xmlClass.NameTemplate
                };

                xmlClass.ClassId = objectClassRepository.Create(xmlClass.Name, tblClassData);
                // IsNew makes SetIcons read NewIconId and makes SetDefaultTemplateIfNotExists pick
                // a default template for this class.
                xmlClass.IsNew = true;
                // Needs ClassId from Create and the kind ids set by ImportOrValidateProperties,
                // which ran earlier.
                AssignPropertiesForClass(xmlClass, properties);

                xmlClass.Icon.NewIconId = iconId;

                ImportLocalizations(xmlClass.ClassId.Value, xmlClass.Localizations, tLocalization.Table.tblClass,
                    tLocalization.Column.ClassName);
            }
        }
    }

    /// <summary>
    /// Resolves each class property name to a kind id, first by lowercased name, then through the
    /// column name of the same-named XML property, and attaches all ids in one call. First throws
    /// if the name is not among the exported properties; a name matching no kind either way throws
    /// ImportException.
    /// </summary>
    private void AssignPropertiesForClass(ClassXmlModel classModel, IEnumerable<PropertyXmlModel> properties)
    {
        tblKind? dbKind;

        List<int> propertyIds = [];

        foreach (string propertyName in classModel.ClassProperties)
        {
            dbKind = objectPropertyKindRepository.GetByName(propertyName.ToLower()).FirstOrDefault();
            if (dbKind == null)
            {
                var xmlProperty = properties.First(p => p.txtName == propertyName);
                var columnName = xmlProperty.ColumnName;
                dbKind = objectPropertyKindRepository.GetByColumnName(columnName);

                if (dbKind == null)
                {
                    throw new ImportException($"Property {propertyName} should exist by now, but was not found");
                }
            }

            propertyIds.Add(dbKind.intKindId);
        }

        objectPropertyRepository.AddPropertiesToClass(classModel.ClassId!.Value, propertyIds);
    }

    /// <summary>
    /// Creates or checks the object tree, then in Import mode runs the work that needs every node
    /// to exist: class icons, default templates, name recalculation and cache updates.
    /// </summary>
    private void ImportOrValidateObjects(ExportDataXmlModel data, int? parentId, ImportViewModel importViewModel)
    {
        IEnumerable<ObjectXmlModel> allObjects = data.Objects.FlattenTree(o => o.ChildObjects);

        // The lookups are keyed by class name, property name and value-list property name;
        // ToDictionary throws ArgumentException if the document repeats a key.
        ImportObjectsRec(data.Objects, data.Classes.ToDictionary(c => c.Name),
            data.Properties.ToDictionary(p => p.txtName),
            data.PropertyValueLists.ToDictionary(vl => vl.PropertyName), allObjects, parentId, importViewModel);

        if (importViewModel.Action == ImportAction.Validate)
        {
            return;
        }

        SetIcons(data.Classes);

        if (importViewModel.IsTemplates)
        {
            SetDefaultTemplateIfNotExists(data);
        }

        // Only top-level objects are iterated; the Subtree calls cover their descendants.
        foreach (ObjectXmlModel model in data.Objects)
        {
            objectPropertyRepository.RecalcObjectName(model.intNodeId);
            objectPropertyRepository.RecalcObjectNameSubtree(model.intNodeId);
            objectPropertyRepository.UpdateCacheForSubtree(model.intNodeId);
        }

        // Builds a comma-separated list of every object with a positive intNodeId, e.g. ids 101,
        // 102 and 105 give "101,102,105", for the alert and cache updates.
        string ids = string.Join(",", allObjects.Where(n => n.intNodeId > 0).Select(n => n.intNodeId));
        objectPropertyRepository.CalculateRequiredPropertyAlert(ids, false);
        objectRepository.UpdateNodeCachedCols(ids);
    }

    /// <summary>
    /// Walks the object tree depth-first, each object before its children, and passes the object's
    /// node id as the parent of its children.
    /// </summary>
    private void ImportObjectsRec(IEnumerable<ObjectXmlModel> objects, IDictionary<string, ClassXmlModel> classes,
        IDictionary<string, PropertyXmlModel> properties, IDictionary<string, PropertyValueListXmlModel> valueLists,
        IEnumerable<ObjectXmlModel> allObjects, int? parentNodeId, ImportViewModel importViewModel)
    {
        foreach (ObjectXmlModel model in objects)
        {
            bool isDuplicated = false;
            // Checks each unique property's value against existing objects of the same class; a
            // class without a ClassId yet, such as a new class in Validate mode, is not checked.
            // The indexer throws KeyNotFoundException if a value names a property missing from the
            // document.
            foreach (ValuatedPropertyXmlModel prop in model.Properties)
            {
                PropertyXmlModel propModel = properties[prop.Name];
                if (propModel.bolUnique)
                {
                    classes.TryGetValue(model.ClassName, out ClassXmlModel? uniqueCheckClass);
                    isDuplicated = uniqueCheckClass?.ClassId != null &&
                                   UniqueValueExists(propModel, prop.Value, uniqueCheckClass.ClassId.Value);
                    if (isDuplicated)
                    {
                        importViewModel.AddItem(model.FullName, PrintType.PropertyUniquenessViolation);
                        break;
                    }
                }
            }

            // A duplicate skips the object and its whole subtree, since the recursive call below
            // is not reached.
            if (isDuplicated)
            {
                continue;
            }

            // Recorded in both modes; only the block below writes to the database.
            importViewModel.AddItem(model.FullName, PrintType.ValidTemplate);
            if (importViewModel.Action == ImportAction.Import)
            {
                model.lintParentId = parentNodeId;

                classes.TryGetValue(model.ClassName, out ClassXmlModel? exportClassType);

                // The class must be in the document with a resolved ClassId by now;
                // ImportOrValidateClasses sets it in Import mode.
                model.ClassId = exportClassType!.ClassId!.Value;

                // A parentless template of another class is placed under the special template
                // node. Because parentNodeId itself is replaced, later siblings in this loop are
                // also created under that node.
                if (parentNodeId == null && model.IsTemplate && model.ClassId != ObjectTemplatesClassId)
                {
                    var specTemplateId = objectRepository.GetSpecialObjectByClassId(ObjectClass.Code.SpecObjTemplate).intNodeId;
                    parentNodeId = specTemplateId;
                    model.lintParentId = specTemplateId;
                }

                tblNode tblNode = XmlExportMapper.ToTblNode(model);
                tblNode.lintClassId = exportClassType.ClassId!.Value;

                // The node is created from the class template first and then overwritten with the
                // XML data.
                int newId = objectRepository.CreateFromTemplate(exportClassType.ClassId!.Value, tblNode.txtName,
                    parentNodeId, currentPersonService.Get()?.iPersonId, true);
                // Re-read so the path and DetectProfileId assigned at creation are copied into
                // tblNode and kept when Update writes the mapped XML values.
                var newNode = objectRepository.GetById(newId);
                // Storing the new id on the model lets the recursive call use it as parent and
                // lets the id list and template steps find the node.
                model.intNodeId = newId;
                tblNode.intNodeId = newId;
                tblNode.txtPath = newNode.txtPath;
                tblNode.DetectProfileId = newNode.DetectProfileId;
                objectRepository.Update(tblNode);

                objectRepository.RefreshNodePath(newId);

                UpdateProperties(newId, newNode.lintClassId, model.Properties, properties);
            }

            ImportObjectsRec(model.ChildObjects, classes, properties, valueLists, allObjects, model.intNodeId,
                importViewModel);
        }
    }

    /// <summary>
    /// A new class takes NewIconId and an existing one intIconId; 0, meaning no icon was resolved,
    /// leaves the class icon unchanged.
    /// </summary>
    private void SetIcons(IEnumerable<ClassXmlModel> classes)
    {
        foreach (ClassXmlModel type in classes)
        {
            int iconId = type.IsNew ? type.Icon!.NewIconId : type.Icon!.intIconId;
            if (iconId != 0)
            {
                objectRepository.UpdateIconByType(type.ClassId!.Value, iconId);
            }
        }
    }

    /// <summary>
    /// Writes each XML property value to the new node, then applies inheritance and required flags.
    /// </summary>
    private void UpdateProperties(int nodeId, int? classId, IEnumerable<ValuatedPropertyXmlModel> propertyValues,
        IDictionary<string, PropertyXmlModel> properties)
    {
        foreach (ValuatedPropertyXmlModel property in propertyValues)
        {
            PropertyXmlModel dbProperty = properties[property.Name];
            // Skips a value when the kind's data type in the database differs from the type
            // declared in the document, so the value is not written with a mismatched type.
            if (objectPropertyKindRepository.GetByKindId(dbProperty.intKindId).KindDataTypeId
                != dbProperty.KindDataTypeId)
            {
                continue;
            }

            Model.Property dataProperty = new()
            {
                ObjectId = nodeId,
                Name = dbProperty.txtName,
                ColumnName = dbProperty.ColumnName,
                Value = GetTypedPropertyValue(property.Value,
                    (KindDataType.KindDataTypeIdEnum)dbProperty.KindDataTypeId),
                KindDataType = (Kind.DataType)dbProperty.KindDataTypeId
            };
            objectPropertyRepository.Update(dataProperty);

            if (property.IsInheritable)
            {
                objectPropertyRepository.InsertInheritableProperties(nodeId, dbProperty.intKindId);
            }

            // Runs once per property value, after that value's Update.
            objectPropertyRepository.InsertInheritedProperties(nodeId);

            // Only a positive kind id on a node with a known class leads to SetRequired for that
            // kind and class id.
            if (dbProperty.intKindId > 0 && property.IsMandatory && classId != null)
            {
                objectPropertyRepository.SetRequired(dbProperty.intKindId, classId.Value);
            }
        }
    }

    /// <summary>
    /// Picks the typed field of the XML value matching the kind's data type; any other type throws
    /// ArgumentException, which ends the import.
    /// </summary>
    private object? GetTypedPropertyValue(PropertyValueXmlModel strigifiedProperty,
        KindDataType.KindDataTypeIdEnum kindDataType) =>
        kindDataType switch
        {
            KindDataType.KindDataTypeIdEnum.Float => strigifiedProperty.FloatValue,
            KindDataType.KindDataTypeIdEnum.Date => strigifiedProperty.DateValue,
            KindDataType.KindDataTypeIdEnum.Text => strigifiedProperty.StringValue,
            KindDataType.KindDataTypeIdEnum.User => strigifiedProperty.IntValue,
            _ => throw new ArgumentException("Invalid KindDataTypeId")
        };

    /// <summary>
    /// Returns the icon id to use: 0 when there is no icon or its description is empty, the id of
    /// an existing icon with the same description, 0 in Validate mode, otherwise the id of the
    /// newly inserted icon.
    /// </summary>
    private int ImportIcon(IconXmlModel? icon, ImportViewModel importViewModel)
    {
        if (icon == null || string.IsNullOrEmpty(icon.txtDesc))
        {
            return 0;
        }

        int? iconId = iconRepository.GetIdByName(icon.txtDesc);
        if (iconId != null)
        {
            importViewModel.AddItem(icon.txtDesc, PrintType.IconAlreadyExists);
            return iconId.Value;
        }

        importViewModel.AddItem(icon.txtDesc, PrintType.ValidIcon);
        if (importViewModel.Action == ImportAction.Validate)
        {
            return 0;
        }

        tblIcon tblIcon = XmlExportMapper.ToTblIcon(icon);

        return iconRepository.Insert(tblIcon);
    }


    /// <summary>
    /// Resolves each exported property to a kind id, first finding or creating the properties on
    /// its value-list chain so their ids can go into lintValueKindId before the kind itself is
    /// created.
    /// </summary>
    private void ImportOrValidateProperties(IEnumerable<PropertyXmlModel> properties,
        IEnumerable<PropertyValueListXmlModel> valueLists, ImportViewModel importViewModel)
    {
        foreach (PropertyXmlModel property in properties)
        {
            // The list runs from the far end of the chain to the direct source: for P taking its
            // list from B, and B from C, it is [C, B].
            IEnumerable<PropertyXmlModel> dependencyProperties = GetDependencyProperties(property, properties);

            if (dependencyProperties.Any())
            {
                PropertyXmlModel? currentProperty = null;
                foreach (PropertyXmlModel dependency in dependencyProperties)
                {
                    if (dependency.intKindId != 0) // dependency property exists
                    {
                        // When an earlier chain entry was handled in this pass, that entry's
                        // lintValueKindId takes this id; otherwise the id is linked to the
                        // property only if this dependency is its direct source.
                        if (currentProperty != null)
                        {
                            currentProperty.lintValueKindId = dependency.intKindId;
                        }
                        else if (property.OthersValueListPropertyName == dependency.txtName)
                        {
                            property.lintValueKindId = dependency.intKindId;
                        }
                    }
                    else
                        // dependency property doesn't exist and needs to be created
                    {
                        // Tracing [C, B]: C is created first and becomes currentProperty, so B
                        // receives C's kind id as its value kind before B is created.
                        if (currentProperty != null && currentProperty.intKindId > 0)
                        {
                            dependency.lintValueKindId = currentProperty.intKindId;
                        }

                        // Returns an existing kind id when one matches by name or column, the new
                        // id in Import mode, or 0 for a new kind in Validate mode, in which case
                        // no link is set.
                        int createdId = ImportSingleProperty(dependency, isDependency: true, valueLists, importViewModel);

                        if (createdId > 0)
                        {
                            if (property.OthersValueListPropertyName == dependency.txtName)
                            {
                                property.lintValueKindId = createdId;
                            }
                        }

                        currentProperty = dependency;
                    }
                }
            }

            // A property already resolved, e.g. as a dependency of an earlier property, has a
            // positive id and is not looked up again.
            if (property.intKindId <= 0)
            {
                ImportSingleProperty(property, isDependency: false, valueLists, importViewModel);
            }
        }
    }

    /// <summary>
    /// Looks for existing kinds by lowercased name and by lowercased column name, merged and
    /// deduplicated by kind id; a match reuses the first one's id, otherwise Import mode creates
    /// the kind with its value list and localizations. The resolved id is written to prop.intKindId
    /// and returned.
    /// </summary>
    private int ImportSingleProperty(PropertyXmlModel prop, bool isDependency,
        IEnumerable<PropertyValueListXmlModel> valueLists, ImportViewModel importViewModel)
    {
        List<tblKind> dbPropsWithSameName = objectPropertyKindRepository.GetByName(prop.txtName.ToLower()).ToList();

        tblKind? dbPropWithMatchingColumn =
            objectPropertyKindRepository.GetByColumnName(prop.ColumnName.ToLower());
        if (dbPropWithMatchingColumn != null)
        {
            dbPropsWithSameName.Add(dbPropWithMatchingColumn);
        }

        dbPropsWithSameName = dbPropsWithSameName.DistinctBy(p => p.intKindId).ToList();

        if (dbPropsWithSameName.Any())
        {
            // Dependencies reuse existing kinds without an item; only properties processed in
            // their own right report PropertyAlreadyExists.
            if (!isDependency)
            {
                importViewModel.AddItem(prop.txtName, PrintType.PropertyAlreadyExists);
            }

            int existingKindId = dbPropsWithSameName.First().intKindId;
            prop.intKindId = existingKindId;
            return existingKindId;
        }

        importViewModel.AddItem(prop.txtName, PrintType.ValidProperty);
        if (importViewModel.Action == ImportAction.Validate)
        {
            return 0;
        }

        tblKind dbModel = XmlExportMapper.ToTblKind(prop);
        int createdKindId = objectPropertyService.Create(dbModel);
        prop.intKindId = createdKindId;

        // Runs after Create because the value rows and localizations need the new kind id.
        ImportValueListForProperty(prop, valueLists);
        ImportLocalizations(prop.intKindId, prop.Localizations, tLocalization.Table.tblKind,
            tLocalization.Column.txtName);

        return createdKindId;
    }

    /// <summary>
    /// Inserts the document's value list for this property, if any, as rows of its kind.
    /// SingleOrDefault throws if the document holds two lists for the same property name.
    /// </summary>
    private void ImportValueListForProperty(PropertyXmlModel property, IEnumerable<PropertyValueListXmlModel> valueLists)
    {
        PropertyValueListXmlModel? listToImport = valueLists
            .Where(vl => vl.PropertyName == property.txtName)
            .SingleOrDefault();

        if (listToImport == null)
        {
            return;
        }

        List<tblKindValue> dbValues = [];

        foreach (PropertyValueXmlModel valueModel in listToImport.Values)
        {
            tblKindValue dbVal = new()
            {
                txtValue = valueModel.StringValue,
                lintKindId = property.intKindId,
                KindValueBehaviorId = valueModel.KindBehaviorId
            };

            dbValues.Add(dbVal);
        }

        objectPropertyKindValueRepository.InsertValues(dbValues);
    }

    /// <summary>
    /// Builds one localization row per XML entry for the given record, table and column and inserts
    /// them in one call.
    /// </summary>
    private void ImportLocalizations(int recordId, IEnumerable<LocalizationXmlModel> localizations,
        tLocalization.Table table, tLocalization.Column column)
    {
        List<tLocalization> dbLocalizations = [];

        foreach (LocalizationXmlModel localization in localizations)
        {
            tLocalization dbLocalization =
                new(localization.LocaleId, recordId, table, column, localization.LocalizedValue);
            dbLocalizations.Add(dbLocalization);
        }

        localizationRepository.InsertList(dbLocalizations);
    }

    /// <summary>
    /// Returns the properties this one takes its value list from, ordered from the end of the chain
    /// back to the direct source; empty when the property names no source.
    /// </summary>
    private IEnumerable<PropertyXmlModel> GetDependencyProperties(PropertyXmlModel property,
        IEnumerable<PropertyXmlModel> exportedProperties)
    {
        List<PropertyXmlModel> result = [];

        // The chain is followed through OthersValueListPropertyName. Single throws when a name is
        // missing from the export or appears twice. A cycle in the XML throws an ImportException.
        if (string.IsNullOrEmpty(property.OthersValueListPropertyName))
        {
            return [];
        }

        PropertyXmlModel current = property;
        // The starting property is pre-marked, so a chain that leads back to it also counts as a
        // cycle.
        HashSet<string> visitedNames = [property.txtName];

        while (!string.IsNullOrEmpty(current.OthersValueListPropertyName))
        {
            PropertyXmlModel parent = exportedProperties.Where(p => p.txtName == current.OthersValueListPropertyName)
                .Single();

            if (!visitedNames.Add(parent.txtName))
            {
                throw new ImportException("Circular dependency detected");
            }

            result.Add(parent);

            current = parent;
        }

        // Reversal puts the chain end first, so ImportOrValidateProperties can create each kind
        // before the one that points to it.
        result.Reverse();

        return result;
    }

    /// <summary>
    /// For each new class, or existing class without a default template, picks among the imported
    /// templates of that class those flagged IsDefault first, then the lowest node id. E.g.
    /// templates 115 and 120 plus default 130 give 130; without 130, 115 is chosen.
    /// </summary>
    private void SetDefaultTemplateIfNotExists(ExportDataXmlModel data)
    {
        IEnumerable<ObjectXmlModel> allObjects = data.Objects.FlattenTree(o => o.ChildObjects);
        foreach (ClassXmlModel cls in data.Classes)
        {
            if (!cls.IsNew && cls.DefaultObjectTemplateNodeId != null)
            {
                continue;
            }

            ObjectXmlModel? firstTemplateForClass = allObjects
                .Where(o => o.ClassId == cls.ClassId && o.IsTemplate)
                .OrderByDescending(o => o.IsDefault)
                .ThenBy(o => o.intNodeId)
                .FirstOrDefault();
            // No matching template, or one without a positive id, leaves the class unchanged.
            if (firstTemplateForClass?.intNodeId is > 0)
            {
                objectClassRepository.SetDefaultTemplateId(cls.ClassId!.Value, firstTemplateForClass.intNodeId);
            }
        }
    }

    /// <summary>
    /// Marks the document invalid when its locale differs from the database's LCID, with a message
    /// naming both languages, or when its model version exceeds 1, without a message; otherwise
    /// sets IsValid. The given view model is modified and returned.
    /// </summary>
    private ImportViewModel Validate(ExportRootXmlModel templateExport, ImportViewModel importViewModel,
        bool isImport)
    {
        CultureInfo dbCulture = dbRepository.GetCultureInfo();

        if (templateExport.Configuration.DbLocaleId != dbCulture.LCID)
        {
            importViewModel.AddItem(string.Empty, PrintType.IncompatibleLanguage);
            importViewModel.IsValid = false;
            importViewModel.ErrorMessage = string.Format(
                Localization.ImportCannotBeDoneIncompatibleLanguageVersion,
                localizationRepository.GetDbLanguageName(templateExport.Configuration.DbLocaleId),
                localizationRepository.GetDbLanguageName(dbCulture.LCID));

            return importViewModel;
        }

        if (templateExport.Configuration.ModelVersion > 1)
        {
            importViewModel.IsValid = false;
            return importViewModel;
        }

        importViewModel.IsValid = true;
        return importViewModel;
    }

    /// <summary>
    /// Stamps the export with the database's LCID, which Validate compares on import.
    /// </summary>
    private ExportRootXmlModel GetExportedObjectsModel(List<int> objectIds, bool includeSubtree)
    {
        ExportRootXmlModel result = new();

        MimerexExportConfigXmlModel config = new()
        {
            DbLocaleId = dbRepository.GetCultureInfo().LCID
        };

        result.Configuration = config;
        result.Data = GetExportedData(objectIds, includeSubtree);

        return result;
    }

    private ExportDataXmlModel GetExportedData(List<int> objectIds, bool includeSubtree)
    {
        ExportDataXmlModel result = new();

        // Null or empty ids give an empty data model.
        if (objectIds == null || objectIds.Count == 0)
        {
            return result;
        }

        // With subtrees, ids inside another listed id's subtree are dropped so no object is
        // exported twice; this edits the caller's list.
        if (includeSubtree)
        {
            SanitizeObjectList(objectIds);
        }

        foreach (int topObjectId in objectIds)
        {
            result.Objects.Add(LoadObject(topObjectId, includeSubtree, null, dbRepository.GetCultureInfo().LCID));
        }

        // Class ids come from every exported object, children included, each taken once.
        List<int> classIds = result.Objects.FlattenTree(t => t.ChildObjects).ToList().Select(t => t.ClassId).Distinct()
            .ToList();
        List<ClassXmlModel> classes = LoadClasses(classIds);
        // Properties come from these classes' template kinds, not from the values present on the
        // objects.
        PropertiesAndValueLists propertiesAndValueLists = LoadProperties(classIds);

        result.Properties = propertiesAndValueLists.Properties;
        result.PropertyValueLists = propertiesAndValueLists.ValueLists;
        result.Classes = classes;

        return result;
    }

    /// <summary>
    /// Maps one node to the XML model with its class, default-template flag, stringified property
    /// values in the given locale and mandatory flags; with includeSubtree it recurses into
    /// first-level children, passing its FullName as their ParentName.
    /// </summary>
    private ObjectXmlModel LoadObject(int objectId, bool includeSubtree, string? parentName, int localeId)
    {
        tblNode dbObject = objectRepository.GetById(objectId);

        vClass typeDbModel = objectClassRepository.GetById(dbObject.lintClassId);
        ObjectXmlModel objectModel = XmlExportMapper.ToObjectXmlModel(dbObject);

        objectModel.ClassName = typeDbModel.txtClass;
        objectModel.ClassId = typeDbModel.intClassId;
        objectModel.ParentName = parentName;
        if (objectModel.IsTemplate)
        {
            int? defaultTplId = objectClassRepository.GetDefaultTemplateId(objectModel.ClassId);
            // A template is default only when its class's default template id equals this node's
            // id; a class without one gives false.
            objectModel.IsDefault = defaultTplId.HasValue && defaultTplId.Value == objectId;
        }

        objectModel.Properties = objectPropertyRepository.GetStringifiedProperties(objectId, localeId).ToList();
        
        foreach (ValuatedPropertyXmlModel prop in objectModel.Properties)
        {
            // Each property name must match a kind by lowercased name; First throws otherwise.
            int kindId = objectPropertyKindRepository.GetByName(prop.Name.ToLower()).First().intKindId;
            bool isMandatory = objectPropertyRepository.IsRequired(new Property
            {
                ObjectId = objectId,
                KindId = kindId
            });

            if (isMandatory)
            {
                prop.IsMandatory = true;
            }
        }

        if (includeSubtree)
        {
            List<int> childrenIds = objectRepository.GetFirstLevelChildIds(objectId, false).ToList();

            foreach (int childId in childrenIds)
            {
                objectModel.ChildObjects.Add(LoadObject(childId, includeSubtree, objectModel.FullName, localeId));
            }
        }

        return objectModel;
    }

    /// <summary>
    /// Collects the template kinds of all exported classes once each, adds the kinds on their
    /// value-list chains, and maps each to an XML property with its source name, value list and
    /// localizations.
    /// </summary>
    private PropertiesAndValueLists LoadProperties(IEnumerable<int> classIds)
    {
        List<tblKind> dbProperties = [];

        List<PropertyXmlModel> properties = [];
        List<PropertyValueListXmlModel> valueLists = [];

        foreach (int classId in classIds)
        {
            dbProperties.AddRange(objectPropertyRepository.GetTemplatePropertiesKinds(classId));
        }

        dbProperties = dbProperties.DistinctBy(p => p.intKindId).ToList();
        dbProperties = GetAllWithValueListProvidingProperties(dbProperties);

        foreach (var prop in dbProperties)
        {
            PropertyXmlModel modelProp = XmlExportMapper.ToPropertyXmlModel(prop);
            // The source kind is in dbProperties because GetAllWithValueListProvidingProperties
            // added each kind on the chain, so the lookup finds it.
            modelProp.OthersValueListPropertyName =
                prop.lintValueKindId.HasValue
                    ? dbProperties.Where(p => p.intKindId == prop.lintValueKindId).FirstOrDefault()!.txtName
                    : null;

            properties.Add(modelProp);

            // A value list is exported for a kind with a source kind or with the 2 bit set in
            // intFlags.
            if (prop.lintValueKindId.HasValue ||
                (prop.intFlags.HasValue && (prop.intFlags.Value & 2) != 0))
            {
                IEnumerable<tblKindValue> dbValues = objectPropertyKindValueRepository.GetByKindId(prop.intKindId);
                PropertyValueListXmlModel valueList = new()
                {
                    PropertyName = prop.txtName,
                    Values = dbValues.Select(val => GetPropertyValueModel(val.txtValue, (int)KindDataType.KindDataTypeIdEnum.Text, val.KindValueBehaviorId)).ToList()
                };
                valueLists.Add(valueList);
            }

            IDictionary<int, string> lodalizations = localizationRepository.GetByPropertyKind(prop.intKindId);

            modelProp.Localizations = lodalizations
                .Select(pair => new LocalizationXmlModel { LocaleId = pair.Key, LocalizedValue = pair.Value })
                .ToList();
        }

        return new PropertiesAndValueLists(properties, valueLists);
    }

    private List<tblKind> GetAllWithValueListProvidingProperties(List<tblKind> properties)
    {
        // ToDictionary keys on kind id, so the input must hold no duplicate ids; LoadProperties
        // dedupes first.
        var result = properties.ToDictionary(p => p.intKindId);

        foreach (var prop in properties.Where(p => p.lintValueKindId != null).ToList())
        {
            // Every kind on the chain is added. TryAdd keeps a kind that is
            // already present.
            var valueListProperty = GetValueListDependencyForProperty(prop);
            var chainKind = prop;
            // Example: A points to B and B to C, which points nowhere; the walk from A adds B,
            // then C, and stops at C.
            while (chainKind.lintValueKindId != null && chainKind.intKindId != valueListProperty.intKindId)
            {
                chainKind = objectPropertyKindRepository.GetByKindId(chainKind.lintValueKindId.Value);
                result.TryAdd(chainKind.intKindId, chainKind);
            }
            result.TryAdd(valueListProperty.intKindId, valueListProperty);
        }

        return result.Values.ToList();
    }

    /// <summary>
    /// Follows lintValueKindId until a kind without one and returns that kind; a kind with no
    /// source returns itself. A kind id seen twice throws ExportException.
    /// </summary>
    private tblKind GetValueListDependencyForProperty(tblKind property)
    {
        HashSet<int> processedKinds = [];

        var current = property;
        while (current.lintValueKindId != null)
        {
            if (processedKinds.Contains(current.intKindId))
            {
                throw new ExportException("Circular dependency detected");
            }

            processedKinds.Add(current.intKindId);
            current = objectPropertyKindRepository.GetByKindId(current.lintValueKindId.Value);
        }

        return current;
    }

    /// <summary>
    /// Removes in place each id that is a child of any other id still in the list. After a removal
    /// the index stays put, because the next id moves into that slot. E.g. [10, 11, 12] with 11
    /// below 10 becomes [10, 12].
    /// </summary>
    private void SanitizeObjectList(List<int> objectIds)
    {
        int index = 0;

        while (objectIds.Count > index)
        {
            // The item's own position is excluded so an id is not compared with itself.
            bool isChild = objectRepository.IsChildOfAnyParent(objectIds[index],
                objectIds.Where((val, ind) => ind != index));

            if (isChild)
            {
                objectIds.RemoveAt(index);
            }
            else
            {
                ++index;
            }
        }
    }

    /// <summary>
    /// Stores the value in the field matching the data type, tagged with the behavior id and the
    /// database LCID; the cast throws InvalidCastException for a value of another type, and an
    /// unknown type id throws ArgumentException.
    /// </summary>
    private PropertyValueXmlModel GetPropertyValueModel(object? value, int kindDataType, int? behaviorId)
    {
        PropertyValueXmlModel model = new()
        {
            KindBehaviorId = behaviorId,
            LocaleId = dbRepository.GetCultureInfo().LCID
        };

        switch (kindDataType)
        {
            case (int)KindDataType.KindDataTypeIdEnum.Text:
                model.StringValue = (string?)value;
                break;
            case (int)KindDataType.KindDataTypeIdEnum.Date:
                model.DateValue = (DateTime?)value;
                break;
            case (int)KindDataType.KindDataTypeIdEnum.Float:
                model.FloatValue = (float?)value;
                break;
            case (int)KindDataType.KindDataTypeIdEnum.User:
                model.IntValue = (int?)value;
                break;
            default:
                throw new ArgumentException($"Unknown property type of type ID {kindDataType}");
        }

        return model;
    }

    /// <summary>
    /// Maps each class id to its name, name template, icon when set, the names of its template
    /// property kinds and its localizations; AssignPropertiesForClass resolves those names back to
    /// kinds on import.
    /// </summary>
    private List<ClassXmlModel> LoadClasses(IEnumerable<int> classIds)
    {
        List<ClassXmlModel> result = [];

        foreach (int typeId in classIds)
        {
            GetObjectTypeModel dbModel = objectClassRepository.GetTypeData(typeId);

            ClassXmlModel classModel = new()
            {
                Name = dbModel.Name,
                NameTemplate = dbModel.ObjectNameTemplate
            };

            if (dbModel.IconId != null)
            {
                classModel.Icon = LoadIconFromDb(dbModel.IconId.Value);
            }

            classModel.ClassProperties = objectPropertyRepository.GetTemplatePropertiesKinds(typeId)
                .Select(kind => kind.txtName)
                .ToList();

            var localizations = localizationRepository.GetByObjectClass(typeId);
            classModel.Localizations = localizations
                .Select(loc => new LocalizationXmlModel { LocaleId = loc.Key, LocalizedValue = loc.Value }).ToList();

            result.Add(classModel);
        }

        return result;
    }

    /// <summary>
    /// Treats values with the tag behavior, empty values and kinds without a positive id as not
    /// duplicated, so new kinds in Validate mode are not checked. Text, date and float pick the
    /// typed field; any other type passes a null value to the repository.
    /// </summary>
    private bool UniqueValueExists(PropertyXmlModel model, PropertyValueXmlModel valueModel, int classId)
    {
        if (valueModel.KindBehaviorId == TagKindValueBehaviorId ||
            string.IsNullOrEmpty(valueModel.Value) ||
            model.intKindId <= 0)
        {
            return false;
        }

        object? value = model.KindDataTypeId switch
        {
            (int)KindDataType.KindDataTypeIdEnum.Text => valueModel.StringValue,
            (int)KindDataType.KindDataTypeIdEnum.Date => valueModel.DateValue,
            (int)KindDataType.KindDataTypeIdEnum.Float => valueModel.FloatValue,
            _ => null
        };

        return objectPropertyRepository.UniqueValueExists(model.intKindId, model.ColumnName, classId, value);
    }

    private IconXmlModel LoadIconFromDb(int iconId)
    {
        tblIcon dbIcon = iconRepository.GetById(iconId);
        return XmlExportMapper.ToAmIconXmlModel(dbIcon);
    }

    /// <summary>
    /// Pairs the two lists built by LoadProperties.
    /// </summary>
    private record PropertiesAndValueLists(
        List<PropertyXmlModel> Properties,
        List<PropertyValueListXmlModel> ValueLists);
}
