/*
 * Holds the API's major and minor version numbers as constants.
 */
namespace Mimerex.RestApi.Infrastructure
{
    public static class Version
    {
        public const int Major = 1;
        public const int Minor = 4;
    }
}
