/*
 * Declares user provisioning per tenant: creating a user from a user name, an adGuid and an
 * e-mail, updating one by person id, and reading selected properties. Properties are keyed by kind
 * code and extension properties by int id, both with dynamic values.
 */
using System;
using System.Collections.Generic;
using Mimerex.API;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.API.AM.Service;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IScimService
{
    int CreateUser(string userName, string adGuid, string email, int tenantId, IDictionary<tblKind.KindCode, dynamic?> properties, IDictionary<int, dynamic?> extensionProperties);
    void UpdateUser(int personId, int tenantId, IDictionary<tblKind.KindCode, dynamic?> properties, IDictionary<int, dynamic?> extensionProperties);
    /// <summary>
    /// Maps a disabled flag to its string value.
    /// </summary>
    string GetAccountDisabledStringValue(bool disabled);
    bool IsImportEnabled(int tenantId);
    IDictionary<int, object?> GetUserProperties(int personId, IEnumerable<int> properties);
}
