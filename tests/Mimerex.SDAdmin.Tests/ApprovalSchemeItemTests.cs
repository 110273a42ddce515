/*
 * Starts every item with all five authority flags set to true, so each row checks that
 * SetByApprovalItemType sets only the flag its type names and clears the other four; a flag the
 * method left alone would still read true and fail.
 */
using Mimerex.WebApp.Models.Database;
using Xunit;

namespace Mimerex.SDAdmin.Tests;

/// <summary>
/// An approval step's type, as the approval-scheme editor posts it, decides which authority it is saved with.
/// </summary>
public class ApprovalSchemeItemTests
{
    [Theory]
    [InlineData("Group", true, false, false, false, false)]
    [InlineData("Custom", false, true, false, false, false)]
    [InlineData("ImmediateSuperiorOfRequester", false, false, true, false, false)]
    [InlineData("TopManager", false, false, false, true, false)]
    [InlineData("Requester", false, false, false, false, true)]
    public void StepType_SetsItsAuthorityAndClearsTheOthers(string type, bool group, bool custom, bool manager, bool topManager, bool requester)
    {
        var item = new tApprovalSchemaItem
        {
            ApprovalItemType = type,
            IsGroupItem = true, IsCustomItem = true, AuthorityRequester = true,
            bApprovalSchemaItemAuthorityManagerOfUser = true, bApprovalSchemaItemAuthorityRootManagerOfUser = true
        };

        item.SetByApprovalItemType();

        // The expected flags follow the InlineData columns after the type, so a row such as
        // ("TopManager", false, false, false, true, false) expects only
        // bApprovalSchemaItemAuthorityRootManagerOfUser to stay set.
        Assert.Equal(group, item.IsGroupItem);
        Assert.Equal(custom, item.IsCustomItem);
        Assert.Equal(manager, item.bApprovalSchemaItemAuthorityManagerOfUser);
        Assert.Equal(topManager, item.bApprovalSchemaItemAuthorityRootManagerOfUser);
        Assert.Equal(requester, item.AuthorityRequester);
    }
}
