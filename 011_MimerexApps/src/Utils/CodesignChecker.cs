using Mimerex.API.Common.Model.Database;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Mimerex.Apps.Utils
{
    /// <summary>
    /// Verifies script signatures against one embedded RSA public key. After Dispose,
    /// ValidateSignature throws ObjectDisposedException.
    /// </summary>
    public class CodesignChecker : IDisposable
    {
        private static readonly RSAParameters PublicKey = new RSAParameters()
        {
            Exponent = new byte[] { 1, 0, 1 },
            // placeholder: 2048-bit RSA public key modulus
            Modulus = new byte[256]
        };

        private RSA? Rsa;
        private readonly bool KeyLoaded;

        public CodesignChecker()
        {
            Rsa = RSA.Create();
            // A key the platform refuses (the embedded modulus is a placeholder) verifies no
            // signature: every signed script then counts as invalid.
            try { Rsa.ImportParameters(PublicKey); KeyLoaded = true; }
            catch (CryptographicException) { }
        }

        public bool ValidateSignature(Script script)
        {
            if (Rsa == null)
                throw new ObjectDisposedException(nameof(CodesignChecker));

            // A missing signature counts as invalid rather than as an error.
            if (string.IsNullOrEmpty(script.Codesign) || !KeyLoaded)
                return false;

            // Malformed base64 throws FormatException instead of returning false.
            byte[] sig = Convert.FromBase64String(script.Codesign);
            byte[] bin = ScriptToBinary(script);
            return Rsa.VerifyData(bin, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        private static byte[] ScriptToBinary(Script script)
        {
            // Null or empty code is verified as zero bytes.
            if (string.IsNullOrEmpty(script.Code))
                return [];

            // make sure we have CRLF line endings
            StringBuilder sb = new StringBuilder(script.Code);
            // The order matters. Doing CR first would turn each CRLF into two breaks. Example:
            // "a\r\nb\rc\n" becomes "a\r\nb\r\nc\r\n".
            sb.Replace("\r\n", "\n"); // first replace if there are CRLF
            sb.Replace('\r', '\n'); // then replace possible lonely CR
            sb.Replace("\n", "\r\n"); // finally replace all LFs with CRLFs
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        void IDisposable.Dispose()
        {
            Rsa?.Dispose();
            Rsa = null;
            GC.SuppressFinalize(this);
        }
    }
}
