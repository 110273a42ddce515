namespace Mimerex.API.AM.Repository.Interfaces;

/// <summary>
/// Access checks on object properties for a person.
/// </summary>
public interface IObjectPropertyRightRepository
{
    /// <summary>
    /// Zda muze osoba modifikovat danou vlastnost daneho objektu
    /// </summary>
    /// <param name="propertiesTable">
    /// "tblCustToObject", když operuje s nastavenými property, nebo 
    /// "tblCustToClass", když operuje s šablonou.</param>
    bool CanModify(int objectId, int propertyKindId, int personId, string propertiesTable);

    /// <summary>
    /// Zda muze osoba mdoifikovat datou vlastnost (právo na zmenu definice vlastnosti)
    /// </summary>
    bool CanModifyPropertyDefinition(int kindId, int personId);
    /// <summary>
    /// Check if user have right to read the property.
    /// </summary>
    /// <param name="objectId">Value from column tblCustomProperty.objectId</param>
    /// <param name="propertyKindId">Value from column tblCustomProperty.kindId</param>
    /// <param name="personId">Value from column tblCustomProperty.personId</param>
    bool CanRead(int objectId, int propertyKindId, int personId);
}
