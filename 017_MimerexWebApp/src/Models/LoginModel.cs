/*
 * Binds the sign-in form: a required username, an untrimmed password, the configured default
 * domain and a flag for showing the Entra login option.
 */
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.API.Common;

namespace Mimerex.WebApp.Models
{
    public class LoginModel
    {
        public LoginProtection LoginProtection;
        public bool UseCAPTCHA;

        [Required]
        [Display(ResourceType = typeof(Localization), Name = "LoginName")]
        public string Username { get; set; }

        [Display(ResourceType = typeof(Localization), Name = "Password")]
        [NoTrim]
        public string Password { get; set; }

        public string DefaultDomain { get; set; }

        [Display(ResourceType = typeof(Localization), Name = "LoginPermanently")]
        public bool InfiniteLogin { get; set; }

        public bool showEntraLogin { get; set; }

        public LoginModel()
        {
            DefaultDomain = DbProperty.Authentication_DefaultDomain;
            LoginProtection = new LoginProtection(DbProperty.CAPTCHAPrivateKey);
            // This is read once at construction. When login protection is on, the getter asks the
            // login-protection service for the current delay, and it reports CAPTCHA only if that
            // delay is -1.
            UseCAPTCHA = LoginProtection.UseCAPTCHA;
        }
    }
}
