// A replacement for DeviceDetector.NET, written for this project from its one caller (017's
// SetCookieMiddleware): SetVersionTruncation, the constructor taking the user agent, Parse and
// IsMobile. Parse looks for the tokens phones and tablets put in their user agent.
using System.Text.RegularExpressions;

namespace DeviceDetectorNET;

public class DeviceDetector
{
    private static readonly Regex MobileAgent = new(
        @"Mobi|Android|iPhone|iPad|iPod|Windows Phone|IEMobile|BlackBerry|BB10|Opera Mini|Kindle|Silk|webOS|Tablet",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

    // How many version parts a parsed version keeps (-1: all); this replacement reports no versions.
    private static int versionTruncation = -1;

    private readonly string userAgent;
    private bool mobile;

    public DeviceDetector(string userAgent)
    {
        this.userAgent = userAgent ?? string.Empty;
    }

    public static void SetVersionTruncation(int truncation)
    {
        versionTruncation = truncation;
    }

    public void Parse()
    {
        mobile = MobileAgent.IsMatch(userAgent);
    }

    public bool IsMobile() => mobile;
}
