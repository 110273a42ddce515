/*
 * Loads and saves the single mail-sending configuration held in the tSmtp table, plus the standard
 * sender address from DbProperty. Get reads the first tSmtp row and replaces a stored password and
 * client secret with KeyUnchangedSentinel. Save swaps any sentinel back for the stored value and
 * clears the secrets the chosen send method does not use. It then replaces the table's contents
 * with the model's row inside a transaction. SendEmailMethod builds dropdown options from Smtp, so
 * Smtp must be set first.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;

using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models.Settings;

public class SettingsSendingMessagesModel
{
	public const string KeyUnchangedSentinel = "{*********}";

	public tSmtp Smtp { get; set; }

	public string OAuthEmail { get; set; }

	public string StandardSenderAddress { get; set; }

	/// <summary>
	/// Offers options with ids 1 to 4, selecting the one equal to SendEmailMethodTypeId. If the
	/// field holds any other value, none is selected.
	/// </summary>
	public IEnumerable<SelectListItem> SendEmailMethod
	{
		get
		{
			var type = Smtp.SendEmailMethodTypeId;
			return new List<SelectListItem>(4)
			{
				new SelectListItem
				{
					Value = 1.ToString(),
					Text = Localization.OAuthGraphApi,
					Selected = type == 1
				},
				new SelectListItem
				{
					Value = 2.ToString(),
					Text = Localization.OAuthSmtp,
					Selected = type == 2
				},
				new SelectListItem
				{
					Value = 3.ToString(),
					Text = Localization.LoginNameAndPassword,
					Selected = type == 3
				},
				new SelectListItem
				{
					Value = 4.ToString(),
					Text = Localization.IntegratedAuthentication,
					Selected = type == 4
				}
			};
		}
	}

	#region Static methods

	public static SettingsSendingMessagesModel Get()
	{
		SettingsSendingMessagesModel sendingMessagesModel = new SettingsSendingMessagesModel();

		using (var scope = ConnectionScope.Get())
		{
			// Assumes tSmtp has a row. Its login is shown as the OAuth email only for methods 1
			// and 2.
			sendingMessagesModel.Smtp = scope.Connection.Query<tSmtp>("select * from tSmtp", transaction: scope.Transaction).FirstOrDefault();

			if (sendingMessagesModel.Smtp.SendEmailMethodTypeId == 2 ||
				sendingMessagesModel.Smtp.SendEmailMethodTypeId == 1)
			{
				sendingMessagesModel.OAuthEmail = sendingMessagesModel.Smtp.sSmtpLogin;
			}
			sendingMessagesModel.StandardSenderAddress = DbProperty.MimerexStandardSenderAddress;
		}
		// An empty or null secret becomes null and any other becomes the sentinel. This happens
		// after the scope closes, and only on the returned model.
		sendingMessagesModel.Smtp.sSmtpPswd = !string.IsNullOrEmpty(sendingMessagesModel.Smtp.sSmtpPswd) ? KeyUnchangedSentinel : null;
		sendingMessagesModel.Smtp.ClientSecret = !string.IsNullOrEmpty(sendingMessagesModel.Smtp.ClientSecret) ? KeyUnchangedSentinel : null;

		return sendingMessagesModel;
	}

	public static bool Save(SettingsSendingMessagesModel model)
	{
		using (var scope = ConnectionScope.Get())
		{
			// Sentinels are resolved against the current row before any clearing, and this read
			// happens before the transaction starts. If no row exists, they become null.
			if (model.Smtp.sSmtpPswd == KeyUnchangedSentinel || model.Smtp.ClientSecret == KeyUnchangedSentinel)
			{
				var old = scope.Connection.Query<tSmtp>("select * from tSmtp", transaction: scope.Transaction).FirstOrDefault();
				if (model.Smtp.sSmtpPswd == KeyUnchangedSentinel) model.Smtp.sSmtpPswd = old?.sSmtpPswd;
				if (model.Smtp.ClientSecret == KeyUnchangedSentinel) model.Smtp.ClientSecret = old?.ClientSecret;
			}

			// For methods 1 and 2 the login is taken from OAuthEmail and the password is dropped.
			// Method 3 keeps only the password, method 4 keeps neither secret, and any other id
			// keeps both.
			if (model.Smtp.SendEmailMethodTypeId == 2 || model.Smtp.SendEmailMethodTypeId == 1)
			{
				model.Smtp.sSmtpLogin = model.OAuthEmail;
				model.Smtp.sSmtpPswd = null;
			}
			else if (model.Smtp.SendEmailMethodTypeId == 3)
			{
				model.Smtp.ClientSecret = null;
			}
			else if (model.Smtp.SendEmailMethodTypeId == 4)
			{
				model.Smtp.sSmtpPswd = null;
				model.Smtp.ClientSecret = null;
			}

			scope.BeginTransaction();

			// Deleting every row and then inserting the model's row keeps tSmtp at a single row.
			scope.Connection.Query("delete from tSmtp", transaction: scope.Transaction);
			scope.Connection.Insert(model.Smtp, scope.Transaction);

			DbProperty.MimerexStandardSenderAddress = model.StandardSenderAddress;

			scope.CommitTransaction();

			return true;
		}
	}
	#endregion
}
