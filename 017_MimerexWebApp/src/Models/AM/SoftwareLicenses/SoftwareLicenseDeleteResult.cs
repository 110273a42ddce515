/*
 * Describes the result of deleting software licences: a not-deleted flag plus upgraded items, each
 * with an id and its original and upgrade names.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses
{
  public class SoftwareLicenseItem
  {
    public int Id { get; set; }
    public string OriginalName { get; set; }
    public string UpgradeName { get; set; }
  }

  public class SoftwareLicenseDeleteResult
  {
    public bool NotDeleted { get; set; }
    /// <summary>
    /// Starts empty rather than null, so callers can enumerate it directly.
    /// </summary>
    public List<SoftwareLicenseItem> UpgradedItems { get; set; } = new List<SoftwareLicenseItem>();
  }
}
