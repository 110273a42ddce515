using System.Collections.Generic;
using System.Threading;

using Newtonsoft.Json;

using Mimerex.API.Common;
using Mimerex.Global;
using Mimerex.WebApp.Service.Common.Authentication.Interfaces;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models
{
    public class LoginProtection
    {
        private bool? _useCAPTCHA;
        private bool? _useLoginProtection;
        private int? _loginProtectionDelay;
        private const int MsInSec = 1000;

        [JsonProperty("success")]
        public string Success { get; set; }

        [JsonProperty("error-codes")]
        public List<string> ErrorCodes { get; set; }

        public string PrivateKey { get; private set; }
        public string PublicKey { get; private set; }

        public LoginProtection(string privateKey)
        {
            PrivateKey = privateKey;
        }

        private static bool GetUseCAPTCHA => DbProperty.CAPTCHAPrivateKey.Length>0 && DbProperty.CAPTCHAPublicKey.Length>0;

        private static bool GetUseLoginProtection => !DbProperty.LoginProtectionOff;

        /// <param name="addNewTry">true preparation of new try</param>
        /// <param name="loginSuccess">true if login was sucessfull (login either by programmer OR end user change password page)</param>
        public static int GetLoginProtectionDelay(bool addNewTry, bool loginSuccess = false)
        {
            var result = -1;
            if (addNewTry)
            {
                if (loginSuccess)
                {
                    result = 1; // login protection will be prepared again
                }
                else
                {
                    result = 0; // increase number of tries by one
                }
            }
            var loginProtectionService = DIContainerAccessor.Get<ILoginProtectionService>();
            return loginProtectionService.GetLoginProtectionDelay(result);
        }

        public bool UseCAPTCHA
        {
            get
            {
                if (LoginProtectionDelay > -1 /*no protection*/)
                {
                    return false; // captcha is showed only when it is over limitedd number of tries
                }
                return (bool)(_useCAPTCHA ?? (_useCAPTCHA = GetUseCAPTCHA));
            }
        }

        public int LoginProtectionDelay
        {
            get
            {
                if (!UseLoginProtection)
                {
                    return 0;
                }
                return (int)(_loginProtectionDelay ?? (_loginProtectionDelay = GetLoginProtectionDelay(false)));
            }
        }

        public bool UseLoginProtection
        {
            get
            {
                return (bool)(_useLoginProtection ?? (_useLoginProtection = GetUseLoginProtection));
            }
        }

        /// <summary>
        /// call always after GetLoginProtectionDelay because it updates FailedLogin table that is required
        /// </summary>
        public void ProcessDelay(bool loginSuccess)
        {
            // get and processing delay must be before query for login, otherwise will be attacker able to try login without delay
            var loginProtectionDelay = GetLoginProtectionDelay(true, loginSuccess);
            if (loginProtectionDelay > 0)
            {
                Thread.Sleep(loginProtectionDelay * MsInSec);
            }
        }
    }
}
