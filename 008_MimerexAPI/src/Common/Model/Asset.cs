namespace Mimerex.API.Common.Model;

/// <summary>
/// Groups the asset check and assignment enums.
/// </summary>
public class Asset
{
  /// <summary>
  /// Check status for one asset
  /// </summary>
  public enum CheckStatus
  {
    /// <summary>
    /// None is 0, the default, so an unset status reads as not checked.
    /// </summary>
    None = 0,
    Pending = 1,
    Found = 2,
    NotFound = 3
  }
  /// <summary>
  /// Reason why asset wasn't found.
  /// </summary>
  public enum CheckReasonNotFound
  {
    /// <summary>
    /// Lost is 0, so an unset reason reads as Lost. Check the status before trusting it.
    /// </summary>
    Lost = 0,
    Stolen = 1,
    Returned = 2,
    HandedToColleague = 3,
    Other = 4
  }

    /// <summary>
    /// Assignment status of the asset
    /// </summary>
  public enum AssignmentStatus
  {
    /// <summary>
    /// There's pending assignment awaiting specified user's confirmation for the asset
    /// </summary>
    Pending = 1,

    /// <summary>
    /// There's accepted assignment of the asset for specified user
    /// </summary>
    Accepted = 2,

    /// <summary>
    /// There's rejected assignment of the asset for specified user
    /// </summary>
    Rejected = 3
  }
}
