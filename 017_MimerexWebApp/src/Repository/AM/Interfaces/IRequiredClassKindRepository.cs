/*
 * Declares reads and writes of the mandatory classes for a property kind and recalculation of the
 * required property value check, either for a node id string with an all flag or for a kind's
 * template property.
 */
using Mimerex.WebApp.Models.Admin.PropertyDefinitions;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface IRequiredClassKindRepository
{
    KindValueCheckType GetKindValueCheckSettings(int kindId);
    IEnumerable<ObjectKindListItem> GetKindValueCheckRequiredObjects(int kindId);
    void DeleteMandatoryClasses(int kindId);
    void UpdateMandatoryClasses(IEnumerable<int> classIds, int kindId);
    void RecalcRequiredPropertyValueCheck(string nodeIds, bool all);

    void RecalcRequiredPropertyValueCheck_TemplateProp(int kindId);
}
