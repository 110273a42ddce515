/*
 * Declares async persistence for object rules: reading, inserting and updating a rule, its mapping
 * rows, ordering, enabling and disabling, source and destination lookups, and logs. Every member
 * returns a Task; only GetCountForTemplateAsync accepts a CancellationToken.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.MimerexModule;
using Mimerex.WebApp.Models.Admin.ObjectRules;
using Dapper;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface IObjectRuleRepository
{
    Task<API.Common.Model.Database.ObjectRule> Get(int id);
    Task Update(API.Common.Model.Database.ObjectRule objectRule);
    Task<int> Insert(API.Common.Model.Database.ObjectRule objectRule);
    Task InsertIntoMapping(API.Common.Model.Database.ObjectRuleMapping model);
    Task RemoveFromMappingById(int id);
    /// <summary>
    /// GetNextOrder, RecalculateOrder, MoveUp and MoveDown together manage the rule order value.
    /// </summary>
    Task<int> GetNextOrder();
    Task RecalculateOrder();
    /// <summary>
    /// GetDestination returns one ObjectDetail, while GetSource and GetObjectsToMove return
    /// sequences.
    /// </summary>
    Task<ObjectDetail> GetDestination(int id);
    Task<IEnumerable<ObjectDetail>> GetSource(int id);
    Task<IEnumerable<ObjectDetail>> GetObjectsToMove(int id);
    Task<bool> IsAnySoure(int id);
    Task<bool> MoveAnyObject(int id);
    Task MoveUp(int id);
    Task<int> GetCountForTemplateAsync(int objectId, IEnumerable<ModuleId> modules, CancellationToken cancellationToken = default);
    Task MoveDown(int id);
    Task Disable(int id);
    Task Enable(int id);
    Task Remove(int id);
    Task InsertLog(API.Common.Model.Database.ObjectRuleLog log);
    Task<API.Common.Model.Database.ObjectRuleLog> GetLog(int id);
}
