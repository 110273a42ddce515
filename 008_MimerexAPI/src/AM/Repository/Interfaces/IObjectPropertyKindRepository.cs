/*
 * Reads property kinds (tblKind) by code, name, id, data type or column name, creates a kind, and
 * adds its sparse column and default values.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IObjectPropertyKindRepository
{
    tblKind GetByCode(tblKind.KindCode code);
    IEnumerable<tblKind> GetByName(string name);
    IEnumerable<tblKind> GetUserNameProperties();
    tblKind GetByKindId(int kindId);
    Task<tblKind> GetByKindIdAsync(int kindId, CancellationToken cancellationToken = default);
    int GetKindIdSettingByName(string name);
    IEnumerable<tblKind> GetByDataType(KindDataType.KindDataTypeIdEnum kindDataType);
    tblKind GetByColumnName(string columnName);
    /// <summary>
    /// Returns the new kind id, which CreateSparseColumnNodeCust and InsertDefaultValuesForNewKind
    /// each take.
    /// </summary>
    int Create(tblKind model);
    void CreateSparseColumnNodeCust(int kindId);
    void InsertDefaultValuesForNewKind(int kindId);
    string GetValueByKindValueBehaviorId(int kindId, int kindValueBehaviorId);
}
