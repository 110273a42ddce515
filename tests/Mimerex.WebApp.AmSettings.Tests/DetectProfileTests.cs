using Dapper;
using Microsoft.Data.SqlClient;
using Mimerex.WebApp.Models.DetectProfiles;
using Xunit;

namespace Mimerex.WebApp.AmSettings.Tests;

/// <summary>
/// Saving a detect profile from its form: the hardware and software methods the form chose, and
/// only one default profile.
/// </summary>
[Collection(nameof(AmSettingsDatabase))]
public class DetectProfileTests
{
    readonly AmSettingsDatabase database;

    public DetectProfileTests(AmSettingsDatabase database)
    {
        this.database = database;
        database.Use();
    }

    (string Name, bool Default, int? Hw, int? Sw, bool Full)[] Profiles()
    {
        using var connection = new SqlConnection(database.ConnectionString);
        return connection.Query<(string, bool, int?, int?, bool)>(
            "select ProfileName, DefaultProfile, HwMethodId, SwMethodId, SwIsFull from DetectProfile order by id").ToArray();
    }

    [Fact]
    public void NewDefaultProfile_WithCommonMethodAndNoSoftware_TakesTheDefaultFromTheOldOne()
    {
        new DetectProfileEditModel { ProfileName = "first", DefaultProfile = true, DetectHw = true, DetectSw = true, HwMethodId = 1, SwMethodId = 2, SwIsFull = true }.Save();
        var second = new DetectProfileEditModel { ProfileName = "second", DefaultProfile = true, IsHwAndSwSettingsCommon = true, CommonMethodId = 5, DetectHw = true, DetectSw = false, SwIsFull = true };
        second.Save();

        Assert.NotEqual(0, second.id);
        // the installed "Default" profile lost its flag to the first, the first to the second
        Assert.Equal(new[] { ("Default", false, (int?)null, (int?)null, false), ("first", false, 1, 2, true), ("second", true, 5, null, false) }, Profiles());
    }
}
