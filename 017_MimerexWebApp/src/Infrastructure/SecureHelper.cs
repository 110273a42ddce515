/*
 * Protects and unprotects strings with ASP.NET Core Data Protection and carries the result as
 * Base64 text. Both directions encode strings as UTF-16, and null or empty input is returned
 * unchanged.
 */
using System;
using Microsoft.AspNetCore.DataProtection;

namespace Mimerex.WebApp.Infrastructure
{
    public static class SecureHelper
    {
        /// <summary>
        /// The reason  string SHOULD uniquely identify the purpose of a protector instance, and must be static
        /// </summary>
        private const string ReasonString = "SecureHelper string";

        /// <summary>
        /// The application name and purpose together isolate these payloads; changing either makes
        /// previously protected strings fail to unprotect.
        /// </summary>
        private static readonly IDataProtector protector = DataProtectionProvider.Create("Mimerex")
            .CreateProtector(ReasonString);

        public static string ProtectString(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(input);
            byte[] protectedBytes = protector.Protect(bytes);

            return Convert.ToBase64String(protectedBytes);
        }

        public static string UnprotectString(string protectedInput)
        {
            if (string.IsNullOrEmpty(protectedInput))
                return protectedInput;

            // Non-Base64 input throws FormatException, and a payload that was altered or protected
            // under other keys throws a cryptographic exception.
            byte[] protectedBytes = Convert.FromBase64String(protectedInput);
            byte[] unprotectedBytes = protector.Unprotect(protectedBytes);

            return System.Text.Encoding.Unicode.GetString(unprotectedBytes);
        }
    }
}
