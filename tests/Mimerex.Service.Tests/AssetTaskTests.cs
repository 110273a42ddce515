using Xunit;

namespace Mimerex.Service.Tests;

/// <summary>
/// The asset management and software asset tasks, each resolved from the service's provider and
/// its action called as the planner would once the module is activated, on a fresh database.
/// </summary>
public class AssetTaskTests() : ServiceDatabase("serviceassets")
{
    [Fact]
    public async Task SetDiscontinuedProductStateTask_RetiresAProductWhoseRetirementDateHasCome()
    {
        // ProductStateId 2: approved; one to be retired since yesterday, one next month.
        int due = Scalar("INSERT dbo.tblProduct (ProductStateId, ProductRejectedFrom) VALUES (2, DATEADD(day, -1, GETUTCDATE())); SELECT SCOPE_IDENTITY()");
        int later = Scalar("INSERT dbo.tblProduct (ProductStateId, ProductRejectedFrom) VALUES (2, DATEADD(month, 1, GETUTCDATE())); SELECT SCOPE_IDENTITY()");
        int system = Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1");

        await Run("SetDiscontinuedProductStateTask");

        Assert.True(Scalar("SELECT ProductStateId FROM dbo.tblProduct WHERE intProductId = @due", new { due }) == 5, Logged);
        Assert.Equal(system, Scalar("SELECT ProductStateModifiedPersonId FROM dbo.tblProduct WHERE intProductId = @due", new { due }));
        Assert.Equal(2, Scalar("SELECT ProductStateId FROM dbo.tblProduct WHERE intProductId = @later", new { later }));
    }
}
