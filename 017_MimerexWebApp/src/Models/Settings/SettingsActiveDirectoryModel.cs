/*
 * Reads and writes the Active Directory default domain and LDAP server directly in DbProperty, and
 * reports whether the application token lacks one fixed role id.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using System;
using System.Linq;

namespace Mimerex.WebApp.Models.Settings;

public class SettingsActiveDirectoryModel
{
	public string ActiveDirectoryServer { get; set; }

	public string DefaultDomain { get; set; }

	public static SettingsActiveDirectoryModel Get()
	{
		SettingsActiveDirectoryModel activeDirectoryModel = new SettingsActiveDirectoryModel();

		activeDirectoryModel.DefaultDomain = DbProperty.Authentication_DefaultDomain;
		activeDirectoryModel.ActiveDirectoryServer = DbProperty.Authentication_LdapServer;

		return activeDirectoryModel;
	}

	public bool IsImportPortraitsMissingRights()
	{
		var roles = Mimerex.API.Internal.ApplicationToken.GetAssignedApplicationRoleIds(Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.Default);
		// True when the assigned application role ids do not contain this id.
		return !roles.Contains("df021288-bdef-4463-88db-98f22de89214");
	}

	public static bool Save(SettingsActiveDirectoryModel model)
	{
		// Nothing is validated, and Save always returns true.
		DbProperty.Authentication_DefaultDomain = model.DefaultDomain;
		DbProperty.Authentication_LdapServer = model.ActiveDirectoryServer;

		return true;
	}
}
