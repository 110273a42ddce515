/*
 * Holds what a sign-in or registration form posts back, together with the CAPTCHA setup the form
 * needs to render. Each new instance builds its LoginProtection from the CAPTCHA private key held
 * in DbProperty. It then copies that object's UseCAPTCHA flag into a field the view can read
 * directly.
 */
using Mimerex.API.Common.Model.Database;
using Microsoft.Extensions.Localization;
using Mimerex.WebApp.Resources;
using System.ComponentModel.DataAnnotations;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using System.Collections.Generic;
using Microsoft.IdentityModel.Tokens;
using HtmlAgilityPack;
using System.Data.Common;
using System.Runtime.Intrinsics.X86;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;

namespace Mimerex.WebApp.Models
{
	public class UserRegistration
	{
		/// <summary>
		/// The three credential strings start empty rather than null, so they can be compared or
		/// trimmed without a null check.
		/// </summary>
		public string Username { get; set; } = "";

		public string Password { get; set; } = "";

		public string Password2 { get; set; } = "";

		public string LoginToken { get; set; }

		public bool FormRegistration { get; set; }

		public int BackgroundImageId { get; set; }

		public int LocaleId { get; set; }

		public LoginProtection LoginProtection;
		public bool UseCAPTCHA;

		public IEnumerable<LanguageNameModel> EnabledLocales { get; set; }

		public UserRegistration()
		{
			// Runs on every construction, including model binding of a posted form, so each bound
			// instance carries its own LoginProtection.
			LoginProtection = new LoginProtection(DbProperty.CAPTCHAPrivateKey);
			UseCAPTCHA = LoginProtection.UseCAPTCHA;
		}

	}
}
