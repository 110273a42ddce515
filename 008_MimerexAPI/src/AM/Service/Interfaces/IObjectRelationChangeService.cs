/*
 * Declares one operation that records a relation column's old and new value with the person.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.AM.Service;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IObjectRelationChangeService
{
    void NewChange(int relationId, int personId, string columnName, object oldValue, object newValue);
}
