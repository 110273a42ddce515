/*
 * Binds the form for logging in while changing the password. Only the username is required, and
 * the three password fields keep their whitespace, so this model does not check that the two
 * new-password entries match.
 */
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.API.Common;

namespace Mimerex.WebApp.Models
{
    public class LoginChangePasswordModel
    {
        public LoginProtection LoginProtection;
        public bool UseCAPTCHA;

        [Required]
        [Display(ResourceType = typeof(Localization), Name = "LoginName")]
        public string Username { get; set; }

        [Display(ResourceType = typeof(Localization), Name = "CurrentPassword")]
        [NoTrim]
        public string CurrentPassword { get; set; }

        [Display(ResourceType = typeof(Localization), Name = "NewPassword")]
        [NoTrim]
        public string NewPassword { get; set; }

        [Display(ResourceType = typeof(Localization), Name = "NewPasswordAgain")]
        [NoTrim]
        public string NewPasswordAgain { get; set; }

        [Display(ResourceType = typeof(Localization), Name = "LoginPermanently")]
        public bool InfiniteLogin { get; set; }

        public LoginChangePasswordModel()
        {
            // UseCAPTCHA is copied once here. LoginProtection.UseCAPTCHA returns false whenever
            // the protection delay is above -1, so this field holds a snapshot taken at
            // construction and is not recomputed later.
            LoginProtection = new LoginProtection(DbProperty.CAPTCHAPrivateKey);
            UseCAPTCHA = LoginProtection.UseCAPTCHA;
        }
    }
}
