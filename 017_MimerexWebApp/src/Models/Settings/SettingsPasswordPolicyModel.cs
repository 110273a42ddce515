/*
 * Carries the password policy between DbProperty and the settings form. Get copies the complexity
 * flag, history count, maximum and minimum age in days, and minimum length into a new model. Save
 * writes the same five values back and always returns true. Each property's label comes from the
 * Localization resources through its Display attribute.
 */
using System.ComponentModel.DataAnnotations;
using Mimerex.API.Common;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Settings;

public class SettingsPasswordPolicyModel
{
	[Display(ResourceType = typeof(Localization), Name = "PasswordComplexity")]
	public bool PasswordComplexity { get; set; }

	[Display(ResourceType = typeof(Localization), Name = "PasswordHistoryCount")]
	public int PasswordHistoryCount { get; set; }

	[Display(ResourceType = typeof(Localization), Name = "PasswordMaximumAgeDays")]
	public int PasswordMaximumAgeDays { get; set; }

	[Display(ResourceType = typeof(Localization), Name = "PasswordMinimumAgeDays")]
	public int PasswordMinimumAgeDays { get; set; }

	[Display(ResourceType = typeof(Localization), Name = "PasswordMinimumLength")]
	public int PasswordMinimumLength { get; set; }

	public static SettingsPasswordPolicyModel Get()
	{
		var model = new SettingsPasswordPolicyModel
		{
			PasswordComplexity = DbProperty.PasswordComplexity,
			PasswordHistoryCount = DbProperty.PasswordHistoryCount,
			PasswordMaximumAgeDays = DbProperty.PasswordMaximumAgeDays,
			PasswordMinimumAgeDays = DbProperty.PasswordMinimumAgeDays,
			PasswordMinimumLength = DbProperty.PasswordMinimumLength
		};

		return model;
	}

	/// <summary>
	/// No range checks are made here; whatever values the model holds are written as they are.
	/// </summary>
	public static bool Save(SettingsPasswordPolicyModel model)
	{
		DbProperty.PasswordComplexity = model.PasswordComplexity;
		DbProperty.PasswordHistoryCount = model.PasswordHistoryCount;
		DbProperty.PasswordMaximumAgeDays = model.PasswordMaximumAgeDays;
		DbProperty.PasswordMinimumAgeDays = model.PasswordMinimumAgeDays;
		DbProperty.PasswordMinimumLength = model.PasswordMinimumLength;

		return true;
	}
}
