namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// How a section's names are listed online: the news editor lists at most Online names of the
    /// services a news item is attached to (SectionService.GetSectionNames top), then ", ...".
    /// </summary>
    public enum HdSectionType
    {
        Online = 3,
    }
}
