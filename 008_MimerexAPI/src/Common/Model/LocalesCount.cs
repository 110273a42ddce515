/*
 * Pairs an Lcid value with an integer Count, as plain data.
 */
namespace Mimerex.API.Common.Model
{
    public class LocalesCount
    {
        public int Lcid { get; set; }

        public int Count { get; set; }
    }
}
