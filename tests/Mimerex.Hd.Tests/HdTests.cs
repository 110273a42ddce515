/*
 * Tests the Hd library's helpers: shared resource texts, the localised suffixes used for reporting
 * views, DateTimeWithZone conversion and formatting, and two chunking extensions. Both chunking
 * tests feed the same kind of lazy sequence, produced by Lines, so each extension must consume a
 * source that is read only once.
 */
using System.Globalization;
using System.Resources;
using Mimerex.Hd;
using Xunit;

namespace Mimerex.Hd.Tests;

public class HdTests
{
    [Fact]
    public void SharedResourceStrings_ReplaceEmptySubjectAndTicketName()
    {
        Assert.Equal("(request tag is missing)", Db.GetSharedResourceString(Db.SharedResourceString.emptySubject));
        Assert.Equal("(untitled)", Db.GetSharedResourceString(Db.SharedResourceString.emptyTicketName));
    }

    [Theory]
    [InlineData("cs")]
    [InlineData("en")]
    [InlineData("de")]
    public void ReportingViewSuffixes_TellEachCustomTableApartInTheViewLanguage(string language)
    {
        // UpdateBIRequestViews appends these to the custom column titles of the same tPersonCust
        // table (requester, solver) and of the other tables, inside a T-SQL literal.
        var resources = new ResourceManager("Mimerex.Hd.Resources.Localization", typeof(Db).Assembly);
        // GetString with an explicit culture looks up that language's resource, independent of the
        // thread's UI culture.
        var culture = CultureInfo.GetCultureInfo(language);
        var suffixes = new[] { "RequesterSuffix", "SolverSuffix", "ServiceSuffix", "SlaSuffix", "RequestersOrganizationSuffix" }
            .Select(key => resources.GetString(key, culture))
            .ToList();

        // Every suffix must be non-blank, or two view columns could get the same title.
        Assert.All(suffixes, suffix => Assert.False(string.IsNullOrWhiteSpace(suffix)));
        // A single quote would end the T-SQL literal the suffix is placed into.
        Assert.All(suffixes, suffix => Assert.DoesNotContain("'", suffix));
        // Suffixes must be distinct so each table's columns can be told apart within one view.
        Assert.Equal(suffixes.Count, suffixes.Distinct().Count());
    }

    [Fact]
    public void DateTimeWithZone_ShowsTheLocalTimeAndItsOffset()
    {
        // A custom zone with a fixed +2 hour offset and no daylight rules keeps the expected time
        // stable.
        var zone = TimeZoneInfo.CreateCustomTimeZone("Test+2", TimeSpan.FromHours(2), "Test+2", "Test+2");
        var value = new DateTimeWithZone(new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Unspecified), zone);

        // The Unspecified input of 12:00 comes back as 14:00, so it is treated as UTC and shifted
        // by the zone's +2 hours.
        Assert.Equal(new DateTime(2024, 7, 1, 14, 0, 0), value.LocalTime);
        // Passing true appends the zone offset in parentheses. Invariant culture gives the
        // MM/dd/yyyy HH:mm:ss layout.
        Assert.Equal("07/01/2024 14:00:00 (UTC+02:00)", value.ToString(true, CultureInfo.InvariantCulture));
        Assert.Equal("07/01/2024 14:00:00", value.ToString(false, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Yields each line as it is read, so the sequence cannot be rewound or counted up front.
    /// </summary>
    static IEnumerable<string> Lines(TextReader reader)
    {
        for (string? line; (line = reader.ReadLine()) != null;)
            yield return line;
    }

    [Fact]
    public void ChunkSplitsALazyReaderIntoItsLinesInOrder()
    {
        // The static call binds to the library's Chunk and not to the framework's
        // Enumerable.Chunk. Five lines in chunks of 2 give "a,b", "c,d" and a short final "e".
        var chunks = IEnumerableExtensions.Chunk(Lines(new StringReader("a\nb\nc\nd\ne")), 2).Select(chunk => string.Join(",", chunk)).ToList();

        Assert.Equal(new[] { "a,b", "c,d", "e" }, chunks);
    }

    [Fact]
    public void GlobalToChunksSplitsALazyReaderIntoItsLinesInOrder()
    {
        var chunks = Mimerex.Global.IEnumerableExtensions.ToChunks(Lines(new StringReader("a\nb\nc\nd\ne")), 2).Select(chunk => string.Join(",", chunk)).ToList();

        Assert.Equal(new[] { "a,b", "c,d", "e" }, chunks);
    }
}
