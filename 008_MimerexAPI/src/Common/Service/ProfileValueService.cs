/*
 * Validates and stores named per-person profile values, each with an optional string and int, in
 * normal or backup form, through a repository. Table display modes are read and written through a
 * cached dictionary keyed per person. Reads try the cache, then the stored int value, then a
 * default chosen from the value name. Writes go to the repository first and then to the cache.
 * Delete turns the filters it is given into extra SQL conditions for the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Dapper.Contrib.Extensions;
using NLog;

namespace Mimerex.API.Common.Service
{
    internal class ProfileValueService : ServiceBase, IProfileValueService
    {
        private readonly IDbContext dbContext;
        private readonly IProfileValueRepository profileValueRepository;

        public ProfileValueService(IProfileValueRepository profileValueRepository, IDbContext dbContext)
        {
            this.profileValueRepository = profileValueRepository;
            this.dbContext = dbContext;
        }

        /// <summary>
        /// The person id must be positive and the value name must not be null or whitespace;
        /// otherwise ArgumentException is thrown before the repository is called.
        /// </summary>
        public void InsertOrUpdate(int personId, string valueName, string stringValue, int? intValue, bool backup = false)
        {
            Log.Debug($"{nameof(InsertOrUpdate)}. {nameof(personId)}: {personId}, {nameof(valueName)}: {valueName}, {nameof(stringValue)}: {stringValue}, {nameof(intValue)}: {intValue}, {nameof(backup)}: {backup}.");

            if (personId <= 0)
            {
                throw new ArgumentException("Invalid person ID.", nameof(personId));
            }

            if (String.IsNullOrWhiteSpace(valueName))
            {
                throw new ArgumentException("ValueName cannot be null or empty.", nameof(valueName));
            }

            this.profileValueRepository.InsertOrUpdate(personId, valueName, stringValue, intValue, backup);
        }

        public ProfileValue Get(int personId, string valueName, bool backup = false)
        {
            Log.Debug($"{nameof(Get)}. {nameof(personId)}: {personId}, {nameof(valueName)}: {valueName}.");

            if (personId <= 0)
            {
                throw new ArgumentException("Invalid person ID.", nameof(personId));
            }

            if (String.IsNullOrWhiteSpace(valueName))
            {
                throw new ArgumentException("ValueName cannot be null or empty.", nameof(valueName));
            }

            return this.profileValueRepository.Get(personId, valueName, backup);
        }

        public TableDisplayMode GetDisplayModeForTableCache(int personId, string valueName)
        {
            Log.Debug($"{nameof(GetDisplayModeForTableCache)}. {nameof(personId)}: {personId}, : {nameof(personId)}, {personId}");

            if (personId <= 0)
            {
                throw new ArgumentException("Invalid person ID.", nameof(personId));
            }

            if (String.IsNullOrWhiteSpace(valueName))
            {
                throw new ArgumentException("ValueName cannot be null or empty.", nameof(valueName));
            }

            // The cache dictionary key is "tablesDisplayMode_" plus the person id, and the value
            // name is the item key. On a miss, the stored int is cast to TableDisplayMode, and a
            // missing value stays null.
            TableDisplayMode? retVal = CacheUtil.GetOrCreateCachedDictionaryItem($"tablesDisplayMode_{personId}", valueName, _ =>
            {
                int? intValue = this.profileValueRepository.GetIntValue(personId, valueName);
                return intValue == null ? (TableDisplayMode?) null : (TableDisplayMode) intValue;
            });

            // With no stored mode, the default is Compact only when the name contains
            // "_desktop_show_in_compact_mode" and none of the four excluded grid names; otherwise
            // it is Full. For example, "HdTicketListCtrl_Search_desktop_show_in_compact_mode"
            // gives Full.
            return retVal ?? (valueName.Contains("_desktop_show_in_compact_mode") && !valueName.Contains("HdTicketListCtrl_AllRequest") && !valueName.Contains("PersonCommunicationGrid") && !valueName.Contains("RequesterTicketsGrid") && !valueName.Contains("HdTicketListCtrl_Search") ? TableDisplayMode.Compact : TableDisplayMode.Full);
        }

        public void SetDisplayModeForTableCache(int personId, string valueName, TableDisplayMode value)
        {
            Log.Debug($"{nameof(SetDisplayModeForTableCache)}. {nameof(personId)}: {personId}, : {nameof(personId)}, {personId}");

            if (personId <= 0)
            {
                throw new ArgumentException("Invalid person ID.", nameof(personId));
            }

            if (String.IsNullOrWhiteSpace(valueName))
            {
                throw new ArgumentException("ValueName cannot be null or empty.", nameof(valueName));
            }

            // The mode is saved as its int value with no string value, as a non-backup entry. The
            // cache is updated only after that write succeeds, so the next read sees the value
            // without a repository call.
            var val = (int)value;
            this.profileValueRepository.InsertOrUpdate(personId, valueName, null, val, false);
            CacheUtil.UpdateOrCreateCachedDictionaryItem($"tablesDisplayMode_{personId}", valueName, value);
        }

        /// <summary>
        /// Unlike the other methods, this does not validate valueName. A null or empty stringValue,
        /// a null personId, a null intValue and backup false each add no condition.
        /// </summary>
        public void Delete(string valueName, string stringValue = null, int? personId = null, int? intValue = null, bool backup = false)
        {
            var conditions = new List<string>();
            if (!string.IsNullOrEmpty(stringValue))
            {
                conditions.Add("StringValue = @stringValue");
            }

            if (personId != null)
            {
                conditions.Add("PersonId = @personId");
            }

            if (intValue != null)
            {
                conditions.Add("IntValue = @intValue");
            }

            if (backup != false)
            {
                conditions.Add("BackUp = @backup");
            }

            // The fragment starts with "and " so it can be appended to the repository's own
            // condition. For example, personId 5 and intValue 2 give "and PersonId = @personId and
            // IntValue = @intValue". With no filters it stays empty.
            string where = string.Empty;
            if (conditions.Any())
            {
                where = "and ";
                where += String.Join(" and ", conditions);
            }

            this.profileValueRepository.Delete(valueName, stringValue, personId, intValue, backup, where);
        }
    }
}
