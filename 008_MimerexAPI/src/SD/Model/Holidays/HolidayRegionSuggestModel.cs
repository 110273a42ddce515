/*
 * Id and name pair for region suggestions, with the name starting empty.
 */
namespace Mimerex.API.SD.Model.Holidays
{
    public sealed class HolidayRegionSuggestModel
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;
    }
}
