/*
 * Checks property rights read through the ObjectProperty facade against the shared database. The
 * constructor points the data context at this database and sets up LibraryLifecycle with the API's
 * registrations. The test seeds a node, a property kind, two persons, a role holding one of them
 * and a read-only KindRight row for the kind, then asks for each person's rights.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Setting;
using Xunit;
using ObjectProperty = Mimerex.API.AM.ObjectProperty;
using PropertyRight = Mimerex.API.AM.Model.PropertyRight;

namespace Mimerex.WebApp.AmObjects.Tests;

/// <summary>
/// The rights on an object's property come from the roles of the person (KindRight), as the asset
/// check commands and the property editor ask for them through the ObjectProperty facade.
/// </summary>
[Collection(nameof(AmObjectsDatabase))]
public class PropertyRightTests
{
    readonly AmObjectsDatabase database;

    public PropertyRightTests(AmObjectsDatabase database)
    {
        this.database = database;
        database.Use();
        var services = new ServiceCollection();
        services.AddMimerexApi();
        // The provider is assigned before Init runs. This happens for each test class instance, so
        // each test builds it again.
        LibraryLifecycle.ServiceProvider = services.BuildServiceProvider();
        LibraryLifecycle.Init();
    }

    /// <summary>
    /// Runs one batch on a new connection and converts the first column of the first row to int.
    /// Every batch here ends in a SELECT so there is a value to convert.
    /// </summary>
    int Scalar(string sql)
    {
        using var connection = new SqlConnection(database.ConnectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    [Fact]
    public void ReadRightOfTheRole_GrantsTheLowestRightOnly_AndOnlyToItsMembers()
    {
        int nodeId = Scalar("INSERT dbo.tblNode (lintClassId, txtName, IsActive) VALUES (1, N'PC-right', 1); SELECT SCOPE_IDENTITY()");
        int kindId = Scalar("INSERT dbo.tblKind (txtName, intKindCode, KindDataTypeId, ColumnName) VALUES (N'Confirmation only', 10035, 1, N'ConfirmationOnly'); SELECT SCOPE_IDENTITY()");
        int readerId = Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) VALUES (N'Reader', GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int otherId = Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) VALUES (N'Other', GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int roleId = Scalar("INSERT dbo.tRole (sRole, RoleBehaviorId) VALUES (N'Property readers', 1); SELECT SCOPE_IDENTITY()");
        // The KindRight row has a null ClassId and grants read, but not modify, to the role.
        Scalar($@"INSERT dbo.tblProperty (lintNodeId, lintKindId, txtValue) VALUES ({nodeId}, {kindId}, N'x');
            INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) VALUES ({readerId}, {roleId});
            INSERT dbo.KindRight (KindId, ClassId, RoleId, CanRead, CanModify) VALUES ({kindId}, NULL, {roleId}, 1, 0);
            SELECT 0");

        Assert.True(ObjectProperty.HasObjectPropertyRight(nodeId, kindId, readerId, PropertyRight.Right.none));
        Assert.False(ObjectProperty.HasObjectPropertyRight(nodeId, kindId, otherId, PropertyRight.Right.none));
        Assert.False(ObjectProperty.HasObjectPropertyRight(nodeId, kindId, readerId, PropertyRight.Right.Modify));
    }
}
