/*
 * Reads the allowed values of a property kind by kind code or kind id, and inserts a batch of
 * values.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IObjectPropertyKindValueRepository
{
    IEnumerable<tblKindValue> GetValuesByKindCode(tblKind.KindCode kindCode);
    IEnumerable<tblKindValue> GetByKindId(int kindId);
    void InsertValues(IEnumerable<tblKindValue> values);
}
