/*
 * Verifies a reCAPTCHA token with Google's siteverify endpoint and looks up a login delay in the
 * login repository. ValidateAsync puts the model's private key and the client's response into the
 * verification URL, fetches the reply with a client from the HttpClientFactory, and accepts the
 * token only when the reply's Success field reads "true". GetLoginProtectionDelay wraps the
 * repository lookup so that any exception becomes a delay of 0.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Repository.Common.Authentication.Interfaces;
using Mimerex.WebApp.Service.Common.Authentication.Interfaces;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.Common.Authentication
{
    public class LoginProtectionService : ILoginProtectionService
    {

        private IHttpClientFactory _httpClientFactory;
        private ILoginRepository _loginRepository;

        public LoginProtectionService(IHttpClientFactory httpClientFactory, ILoginRepository loginRepository)
        {
            _httpClientFactory = httpClientFactory;
            _loginRepository = loginRepository;
        }

        public async Task<bool> ValidateAsync(LoginProtection model, string response, CancellationToken cancellationToken)
        {
            // An empty private key turns verification off, and every response is accepted without
            // contacting Google.
            if (model.PrivateKey.Length == 0)
            {
                return true;
            }

            using var client = _httpClientFactory.CreateClient();

            // Both values are URI-escaped so that characters such as & or + cannot break the query
            // string. A null response is sent as an empty token.
            string url = $"https://www.google.com/recaptcha/api/siteverify?secret={System.Uri.EscapeDataString(model.PrivateKey)}&response={System.Uri.EscapeDataString(response ?? string.Empty)}";
            var googleReply = await client.GetStringAsync(url, cancellationToken);
            // The reply is parsed into the LoginProtection type. Only its Success string is
            // checked next, compared case-insensitively with "true", and a null parse result
            // counts as a failure.
            var reCaptchaResult = JsonConvert.DeserializeObject<LoginProtection>(googleReply);

            // Verify if the token is valid
            if (reCaptchaResult == null || !string.Equals(reCaptchaResult.Success, "true", System.StringComparison.OrdinalIgnoreCase))
            {
                GetLoginProtectionDelay(-2);
                return false;
            }

            return true;
        }

        public int GetLoginProtectionDelay(int loginTry)
        {
            // Any exception from the repository is swallowed and reported as no delay (0), so a
            // failed lookup does not reach the caller.
            try
            {
                return _loginRepository.GetLoginProtectionDelay(loginTry);
            }
            catch (System.Exception)
            {
                return 0;
            }
        }

    }
}
