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

    int Node(string name, int classId, int? parentId = null)
    {
        int id = Scalar("INSERT dbo.tblNode (lintClassId, txtName, lintParentId, IsActive) VALUES (@classId, @name, @parentId, 1); SELECT SCOPE_IDENTITY()", new { classId, name, parentId });
        Execute("INSERT dbo.NodeCust (NodeId) VALUES (@id); EXEC dbo.spRefreshNodeParent @id; EXEC dbo.spRefreshNodePath @id", new { id });
        return id;
    }

    [Fact]
    public async Task AutomaticObjectSortingAllObjectsTask_ARuleMovesAnObjectToItsTarget()
    {
        // Class 1: computers, class 42: locations.
        int office = Node("Office", 42);
        int store = Node("Store", 42);
        int computer = Node("PC-Jana", 1, office);
        int rule = Scalar("INSERT dbo.ObjectRule (Name, Condition, ToObjectId, IsEnabled, [Order]) VALUES (N'Computers to the store', N'', @store, 1, 1); SELECT SCOPE_IDENTITY()", new { store });
        Execute("INSERT dbo.ObjectRuleMapping (ObjectRuleId, FromAllObjects, ObjectsOfTypeId) VALUES (@rule, 1, 1)", new { rule });

        await Run("AutomaticObjectSortingAllObjectsTask");

        Assert.True(Scalar("SELECT lintParentId FROM dbo.tblNode WHERE intNodeId = @computer", new { computer }) == store, Logged);
        // One audit row, naming where the object came from.
        Assert.Equal(office, Scalar("SELECT FromNodeId FROM dbo.ObjectRuleLog WHERE NodeId = @computer AND ObjectRuleId = @rule", new { computer, rule }));
        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM dbo.tblNode WHERE intNodeId = @office AND lintParentId IS NOT NULL", new { office }));
    }
}
