using System.Security.Cryptography;

namespace Mimerex.ImportAD
{
    /// <summary>
    /// Holds a person's portrait and its hash: upper-case hex SHA-1 of the picture, null without
    /// one.
    /// </summary>
    public class Person
    {
        public byte[] Portrait;

        public string Hash => Portrait == null ? null : Convert.ToHexString(SHA1.HashData(Portrait));
    }
}
